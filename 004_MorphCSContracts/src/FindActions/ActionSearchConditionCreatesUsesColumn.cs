namespace Morph.CSContracts.FindActions
{
    /// <summary>
    /// Finds actions that create or use the column ColumnName.
    /// </summary>
    public class ActionSearchConditionCreatesUsesColumn : ActionSearchConditionBase
    {
        public string ColumnName { get; set; } = string.Empty;
    }
}
