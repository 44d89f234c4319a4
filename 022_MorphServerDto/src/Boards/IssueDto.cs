using Newtonsoft.Json;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// An issue of a board, as the API and the notifications send it.
/// </summary>
public class IssueDto
{
    [JsonProperty("id")]
    public Guid Id { get; set; }

    [JsonProperty("slug")]
    public string Slug { get; set; }

    [JsonProperty("title")]
    public string Title { get; set; }

    [JsonProperty("description")]
    public string Description { get; set; }

    [JsonProperty("type")]
    public IssueTypeDto Type { get; set; }

    [JsonProperty("state")]
    public IssueStateDto State { get; set; }

    [JsonProperty("systemState")]
    public IssueSystemStateDto SystemState { get; set; }

    [JsonProperty("boardId")]
    public Guid BoardId { get; set; }

    [JsonProperty("attachments")]
    public List<IssueAttachmentDto> Attachments { get; set; } = new();

    [JsonProperty("customProperties")]
    public List<IssueCustomPropertyDto> CustomProperties { get; set; } = new();

    [JsonProperty("assignedTo")]
    public IssueAssigneeDto AssignedTo { get; set; }

    [JsonProperty("idempotencyKey")]
    public string IdempotencyKey { get; set; }

    [JsonProperty("dueDateLocal")]
    public DateTime? DueDateLocal { get; set; }

    [JsonProperty("createdUTC")]
    public DateTime? CreatedUTC { get; set; }

    [JsonProperty("updatedUTC")]
    public DateTime? UpdatedUTC { get; set; }

    [JsonProperty("logicalClock")]
    public long LogicalClock { get; set; }
}
