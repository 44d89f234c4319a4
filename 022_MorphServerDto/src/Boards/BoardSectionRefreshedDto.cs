using System;
using Newtonsoft.Json;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// A board section whose data files changed, so the client reloads it.
/// </summary>
public class BoardSectionRefreshedDto
{
    [JsonProperty("sectionId")]
    public Guid SectionId { get; set; }
}
