using System.Runtime.Serialization;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers.DbRowsAddedPoller
{
    /// <summary>
    /// EnumMember values take effect only with a string converter, as this enum has none itself.
    /// </summary>
    public enum TriggerConditionKindDto
    {
        [EnumMember(Value = "tableRowCountIncreases")]
        TableRowCountIncreases = 0,

        [EnumMember(Value = "fieldValueIncreases")]
        FieldValueIncreases = 1
    }
}
