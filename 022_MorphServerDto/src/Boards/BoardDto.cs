using Newtonsoft.Json;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// A board with its ordered sections.
/// </summary>
public class BoardDto
{
    [JsonProperty("id")]
    public Guid Id { get; set; }

    [JsonProperty("displayName")]
    public string DisplayName { get; set; }

    [JsonProperty("code")]
    public string Code { get; set; }

    [JsonProperty("sections")]
    public List<BoardSectionDto> Sections { get; set; } = new();
}

/// <summary>
/// A board to create: its name, code and sections.
/// </summary>
public class CreateBoardRequestDto
{
    [JsonProperty("displayName")]
    public string DisplayName { get; set; }

    [JsonProperty("boardCode")]
    public string BoardCode { get; set; }

    [JsonProperty("sections")]
    public List<BoardSectionDto> Sections { get; set; } = new();
}

/// <summary>
/// A board's new name, code and sections.
/// </summary>
public class UpdateBoardRequestDto
{
    [JsonProperty("id")]
    public Guid Id { get; set; }

    [JsonProperty("displayName")]
    public string DisplayName { get; set; }

    [JsonProperty("code")]
    public string Code { get; set; }

    [JsonProperty("sections")]
    public List<BoardSectionDto> Sections { get; set; } = new();
}
