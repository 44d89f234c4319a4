namespace Morph.CSContracts.EditableDataset
{
    public partial class EditableDatasetModel
    {
        /// <summary>
        /// Messages of the edit checks (EditValidationException) and the name of new columns.
        /// </summary>
        static class Text
        {
            public const string OutOfIndexError = "The position is outside the dataset.";
            public const string NewColumnDefaultName = "Column";
            public const string VariableCantBeNull = "The value can't be null.";
            public const string CantBeNull = "The column name can't be empty.";
            public const string CantContainSpecialCharacters = "The column name can't contain special characters.";
            public const string NameIsAlreadyUsed = "The column name is already used.";
            public const string ColumnNameDoesntExist = "The column name doesn't exist.";
            public const string InvalidColumnMatrix = "The columns to insert must all have the same length.";
            public const string NotExpectingNull = "A cell to insert is null.";

            public static string FormatDebugError(string what, int column, int row) =>
                $"{what} out of range: column {column}, row {row}.";
        }
    }
}
