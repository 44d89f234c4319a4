using Newtonsoft.Json;

namespace Morph.Server.Dto.Boards;

/// <summary>
/// A parameter value of an attached catalog item or server task. ValueType is "Nothing", "Cell.Text"
/// (ValueCellText) or "Raw.Text" (ValueRawText).
/// </summary>
public class IssueAttachmentParameterValueDto
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("valueType")]
    public string ValueType { get; set; }

    [JsonProperty("valueCellText")]
    public string ValueCellText { get; set; }

    [JsonProperty("valueRawText")]
    public string ValueRawText { get; set; }
}
