namespace Morph.CSContracts.PdfReporting
{
    /// <summary>
    /// The totals of a report table, keyed by column name: one total per column.
    /// </summary>
    public class ColumnTotalCollection : XmlPersistableKeyedCollection<string, ColumnTotal>
    {
        protected override string ElementName
        {
            get { return "columntotal"; }
        }

        protected override string GetKeyForItem(ColumnTotal item)
        {
            return item.ColumnName;
        }
    }
}
