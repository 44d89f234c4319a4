using Newtonsoft.Json;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// Creates an issue on a board.
/// </summary>
public class CreateIssueRequestDto
{
    [JsonProperty("title")]
    public string Title { get; set; }

    [JsonProperty("description")]
    public string Description { get; set; }

    [JsonProperty("boardId")]
    public Guid BoardId { get; set; }

    [JsonProperty("typeId")]
    public string TypeId { get; set; }

    [JsonProperty("stateId")]
    public string StateId { get; set; }

    [JsonProperty("autoArchiveDate")]
    public DateTime? AutoArchiveDate { get; set; }

    [JsonProperty("assignee")]
    public IssueSetAssigneeDto Assignee { get; set; }

    [JsonProperty("dueDateLocal")]
    public DateTime? DueDateLocal { get; set; }

    [JsonProperty("idempotencyKey")]
    public string IdempotencyKey { get; set; }

    [JsonProperty("attachments")]
    public List<IssueAttachmentDto> Attachments { get; set; }

    [JsonProperty("customProperties")]
    public List<IssueCustomPropertyDto> CustomProperties { get; set; }
}
