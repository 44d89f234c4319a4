namespace Morph.CSContracts.Reporting
{
    /// <summary>
    /// The total of one column of a tab's report table: PdfReporting's column total (column name, aggregation,
    /// the result of the last run; saved the same way) held by a tab report table.
    /// </summary>
    public class ColumnTotal : PdfReporting.ColumnTotal
    {
        public ColumnTotal()
        {
        }

        public ColumnTotal(string columnName, Aggregation aggregation)
            : base(columnName, aggregation)
        {
        }
    }
}
