namespace Morph.CSContracts.Charting
{
    /// <summary>
    /// The names of the elements and attributes a chart's categories are saved under (Category and
    /// CategoryCollection).
    /// </summary>
    internal static class Schema
    {
        public const string CATEGORIES = "Category";
        public const string CATEGORY_COLUMNNAMES = "ColumnNames";
        public const string CATEGORY_SORT_TYPE = "sortType";
        public const string CATEGORY_SORT_ORDER = "sortOrder";
        public const string CATEGORY_SORT_SERIE = "sortSeries";
        public const string CATEGORY_SORT_COLUMN = "sortColumn";
        public const string CATEGORY_SORT_COLUMN_AGGREGATION = "sortColumnAggregation";
    }
}
