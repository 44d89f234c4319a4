namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Texts of the peek, pivot, play-sound and Power BI command steps (AM.UI): the sentence pieces of their
    /// descriptions and documentation, placeholders shown for settings not yet made, and messages. The
    /// PropertyName_ members are read through nameof, as property labels.
    /// </summary>
    public static class AM
    {
        public static class UI
        {
            // Property labels (read through nameof).
            public const string PropertyName_File = "File";
            public const string PropertyName_Table2 = "Table";
            public const string PropertyName_Peek_ColumnName2 = "Column";
            public const string PropertyName_RowNumber = "Row number";
            public const string PropertyName_RowNumberOrName = "Row number";
            public const string PropertyName_PivotOn = "Pivot on";
            public const string PropertyName_Values = "Values";
            public const string PropertyName_PowerBiGroup = "Power BI connection";

            // PeekAction.
            public const string OP_Peek = "Peek ";
            public const string OP_Doc_Peek = "Take the value of ";
            public const string OP_TheLastRow = "the last row";
            public const string OP_TheFirstRow = "the first row";
            public const string OP_Row = "row ";
            public const string OP_Doc_Row = "row ";
            public const string OP_FirstRowFrom = "the row whose number is the first value of ";
            public const string OP_IsGreater = "";
            public const string OP_From = " from column ";
            public const string OP_InTable = " in table ";
            public const string OP_AsNewColumn = " as a new column.";

            // PivotAction.
            public const string OP_MakePivotTable = "Make a pivot table on ";
            public const string OP_FormingColumns = ", forming columns with ";
            public const string OP_Brackets = " of ";
            public const string OP_Pivot_InTable = " in the table";
            public const string OP_Doc_Pivot_InTable = " in the table";
            public const string OP_WithColumnsSorted = ", with the new columns sorted.";
            public const string OP_WithColumnsInOrderOfAppearance = ", with the new columns in their order of appearance.";
            public const string OP_PreservingDataFormatting = " Data formatting is preserved.";
            public const string PlaceholderColumnName16 = "(column not set)";
            public const string PlaceholderColumnName17 = "(column not set)";
            public const string PlaceholderColumnName18 = "(column not set)";
            public const string PlaceholderColumnName19 = "(column not set)";

            // PlaySoundAction.
            public const string OP_PlayTheSound = "Play a sound";
            public const string OP_Play = "Play the sound file ";
            public const string OP_PlaySystemSound = "Play the system sound ";
            public const string OP_OrDot = ".";
            public const string PlaceholderFilePath = "file";

            // PowerBiCommandAction.
            public const string OP_SemicolonNewLine = ";\n";
            public const string OP_PowerBiConnection = "Using the Power BI connection ";
            public const string OP_WithTheSettings = " with the following settings:";
            public const string ExceptionMessage_InvalidPowerBiCommandType = "Invalid Power BI command type.";
        }
    }
}
