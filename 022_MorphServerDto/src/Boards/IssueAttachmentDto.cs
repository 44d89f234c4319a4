using Newtonsoft.Json;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// An attachment of an issue. Type is "File" or "Folder" (Path), "CatalogItem" (Id or Path), "WebLink"
/// (Url, Text) or "ServerTask" (Id); catalog items and server tasks carry parameter values.
/// </summary>
public class IssueAttachmentDto
{
    [JsonProperty("type")]
    public string Type { get; set; }

    [JsonProperty("path")]
    public string Path { get; set; }

    [JsonProperty("id")]
    public Guid? Id { get; set; }

    [JsonProperty("url")]
    public string Url { get; set; }

    [JsonProperty("text")]
    public string Text { get; set; }

    [JsonProperty("displayName")]
    public string DisplayName { get; set; }

    [JsonProperty("resultTypeCode")]
    public string ResultTypeCode { get; set; }

    [JsonProperty("useNonDefaultParameters")]
    public bool? UseNonDefaultParameters { get; set; }

    [JsonProperty("promptForParameters")]
    public bool? PromptForParameters { get; set; }

    [JsonProperty("parameterValues")]
    public List<IssueAttachmentParameterValueDto> ParameterValues { get; set; }
}
