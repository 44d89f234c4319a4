using Newtonsoft.Json;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// The editable fields of an issue; also the document a JSON Patch of an issue applies to.
/// </summary>
public class UpdateIssueRequestDto
{
    [JsonProperty("title")]
    public string Title { get; set; }

    [JsonProperty("description")]
    public string Description { get; set; }

    [JsonProperty("typeId")]
    public string TypeId { get; set; }

    [JsonProperty("stateId")]
    public string StateId { get; set; }

    [JsonProperty("systemState")]
    public IssueSystemStateDto SystemState { get; set; }

    [JsonProperty("assignee")]
    public IssueSetAssigneeDto Assignee { get; set; }

    [JsonProperty("dueDateLocal")]
    public DateTime? DueDateLocal { get; set; }

    [JsonProperty("attachments")]
    public List<IssueAttachmentDto> Attachments { get; set; }

    [JsonProperty("customProperties")]
    public List<IssueCustomPropertyDto> CustomProperties { get; set; }
}
