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
        FieldValueIncreases = 1,

        /// <summary>
        /// An update that keeps the trigger's stored condition.
        /// </summary>
        [EnumMember(Value = "unchanged")]
        Unchanged = 2,

        /// <summary>
        /// No condition given (the trigger made without a request body); a trigger is not made with it.
        /// </summary>
        [EnumMember(Value = "none")]
        None = 3
    }
}
