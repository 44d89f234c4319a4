using System;
using Newtonsoft.Json;

namespace Morph.Server.Dto.Catalog
{
    /// <summary>
    /// The commands a catalog item gets in place of its own (the 005 SDK client's copy sends it).
    /// </summary>
    public sealed class SetCatalogItemCommandsRequestDto
    {
        [JsonProperty("commands")]
        public CatalogItemCommandDto[] Commands { get; set; } = Array.Empty<CatalogItemCommandDto>();
    }
}
