namespace Morph.CSContracts.CrossTables
{
    /// <summary>
    /// The names of the elements and attributes a cross table's settings are saved under (CrossTableCore.Read and
    /// Save).
    /// </summary>
    internal static class CrossTableXmlNames
    {
        public const string RowColsX = "Rows";
        public const string AddRowWithColTotalsX = "AddRowWithColumnTotals";
        public const string SortRows = "SortRows";
        public const string RowsSortColumn = "RowsSortColumn";
        public const string RowsSortAggregation = "RowsSortAggregation";
        public const string RowsSortOrder = "RowsSortOrder";
        public const string ColsX = "Columns";
        public const string AddColsWithRowTotalsX = "AddColumnWithRowTotals";
        public const string SortCols = "SortColumns";
        public const string ColsSortOrder = "ColumnsSortOrder";
        public const string MetricsX = "Metrics";
        public const string MetricColWidthX = "MetricColumnWidth";
        public const string IsLegendExpandedX = "IsLegendExpanded";
    }

    /// <summary>
    /// Property names a cross table's validation messages name.
    /// </summary>
    internal static class Res
    {
        public const string PropCrossTableRowsSortColumn = "Rows sort column";
        public const string PropCrossTableColumnsColumn = "Column";
    }
}
