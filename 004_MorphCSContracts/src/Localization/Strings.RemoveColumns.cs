namespace Morph.CSContracts
{
    public static partial class Strings
    {
        // The two titles of the remove-columns editor's column list (each read off its name): the stored
        // names alone while the input is not calculated, the input's columns once it is.
        public const string ColumnsToRemove = "Columns to remove";
        public const string ColumnsToRetain = "Columns to retain";
    }
}
