namespace Morph.CSContracts.FindActions
{
    /// <summary>
    /// Finds actions that create or use the column ColumnName.
    /// </summary>
    public class ActionSearchConditionCreatesUsesColumn : ActionSearchConditionBase
    {
        public ActionSearchConditionCreatesUsesColumn()
        {
        }

        /// <summary>The condition on one column (the find window opened from a column searches for it).</summary>
        public ActionSearchConditionCreatesUsesColumn(string columnName)
        {
            ColumnName = columnName ?? string.Empty;
        }

        public string ColumnName { get; set; } = string.Empty;
    }
}
