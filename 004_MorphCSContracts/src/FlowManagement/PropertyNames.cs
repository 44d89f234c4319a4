namespace Morph.CSContracts.FlowManagement
{
    /// <summary>
    /// Names of model properties that the desktop's editors set by name (with undo), such as the column totals of a
    /// report table view.
    /// </summary>
    public static class PropertyNames
    {
        public const string ColumnTotals = nameof(PdfReporting.ReportTableView.ColumnTotals);
    }
}
