/*
 * Describes one web task execution under camel-case JSON names; WebTaskExecutionsListDto wraps
 * several of them.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.WebAutomation.WebTaskExecutions;

public sealed class WebTaskExecutionDto
{
    [JsonProperty("executionId")]
    public string ExecutionId { get; set; } = null!;

    [JsonProperty("creationDate")]
    public DateTime CreationDate { get; set; }

    [JsonProperty("webTaskName")]
    public string? WebTaskName { get; set; }

    [JsonProperty("webUserEmail")]
    public string? WebUserEmail { get; set; }

    /// <summary>
    /// May be null; when set, WebTaskExecutionStateDto supplies its type tag and data.
    /// </summary>
    [JsonProperty("state")]
    public WebTaskExecutionStateDto? State { get; set; }

    [JsonProperty("statusText")]
    public string? StatusText { get; set; }
}

public class WebTaskExecutionsListDto
{
    /// <summary>
    /// Starts as an empty array so an unfilled list serializes as [].
    /// </summary>
    public WebTaskExecutionDto[] Values { get; set; } = new WebTaskExecutionDto[0];
}
