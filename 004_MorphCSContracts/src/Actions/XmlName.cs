namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// XML attribute names of the reorder-columns-with-list action, written and read back under the same names.
    /// </summary>
    public static class XmlName
    {
        public const string ColumnName = "ColumnName";
        public const string ReorderColumnsNotInListOption = "ColumnsNotInListOption";
    }
}
