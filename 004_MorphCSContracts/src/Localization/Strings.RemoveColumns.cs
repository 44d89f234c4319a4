namespace Morph.CSContracts
{
    public static partial class Strings
    {
        // The two titles of a remove-columns column list (each read off its name); the remove-columns
        // editor shows ColumnsToRemove, over the stored names alone or over the input's columns.
        public const string ColumnsToRemove = "Columns to remove";
        public const string ColumnsToRetain = "Columns to retain";
    }
}
