using System;
using Morph.Server.Dto.Catalog;
using Newtonsoft.Json;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// A new state value on a board: either StateId (a catalog state) or SharedMemoryKey (a shared
/// memory value) is set; the unset one is left out of the JSON.
/// </summary>
public class BoardStateValuesUpdateDto
{
    [JsonProperty("stateId", NullValueHandling = NullValueHandling.Ignore)]
    public Guid? StateId { get; set; }

    [JsonProperty("sharedMemoryKey", NullValueHandling = NullValueHandling.Ignore)]
    public string SharedMemoryKey { get; set; }

    [JsonProperty("value")]
    public CatalogComputedStateDto Value { get; set; }
}
