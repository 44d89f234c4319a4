namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// XML names and documentation texts of ImportDelimitedTextAction (imported there with
    /// "using static"). The XML names are the ones the delimited-text import has always saved
    /// under (InputFile, SkipLines, Separator, TextEncoding ...).
    /// </summary>
    public static class ImportDelimitedTextStrings
    {
        // XML element and attribute names.
        public const string CGE00 = "InputFile";
        public const string CGE01 = "Separator";
        public const string CGE02 = "ColumnNames";
        public const string CGE05 = "MaxLines";
        public const string CGE06 = "TextEncoding";
        public const string CGE10 = "ShowParsingErrors";
        public const string CGE11 = "NumericValuesTreatmentOption";
        public const string CGE15 = "ColumnsDontHaveHeaders";
        public const string CGE20 = "SkipLines";
        public const string CGE25 = "IgnoreQuoting";
        public const string CGE30 = "LoadAllColumns";
        public const string CGE31 = "AddColumnsWhenRowsHaveMoreValuesThanHeaders";
        public const string CH4C = "DecimalSeparator";
        public const string CJC8 = "ThousandSeparator";

        // Documentation texts.
        public const string CGG00 = "Import {0} from {1}";
        public const string CGG10 = "all columns";
        public const string CGG20 = "column";
        public const string CGG30 = "a delimited text file.";
        public const string CGG40 = "delimited text files.";
        public const string CGG50 = "delimited text";
        public const string CGG60 = "Import options: ";
        public const string CGG70 = ", ";
        public const string CGG80 = "encoding is";
        public const string CGG90 = ", decimal ";
        public const string CGG100 = ", skipped a number of lines specified by the first value in ";
        public const string CGG110 = ", skipped ";
        public const string CGG120 = "line";
        public const string CGG130 = "a number of {0} specified by the first value in ";
        public const string CGG140 = ", maximum lines loaded: ";
        public const string CGG150 = ", erroneous rows recorded in log";
        public const string CGG160 = ", quoted strings not processed as single fields";
        public const string CGG170 = ", columns added for rows with more values than headers";
        public const string CGG180 = ", numeric values treated as ";
        public const string CGG190 = ", no column names in the first line";
        public const string CGG200 = ".";

        /// <summary>
        /// Follows the column count in the opening sentence; the selected names are listed after it.
        /// </summary>
        public const string ColumnCountSuffix = ":";

        // File dialog filter, default extension and folder search patterns (IActionWithInputFile).
        public const string TextFileFilter = "Text files (*.csv *.txt *.tsv)|*.csv;*.txt;*.tsv|All files (*.*)|*.*";
        public const string TextFileDefaultExtension = ".csv";
        public const string TextFileSearchExtensions = "*.csv;*.txt;*.tsv";

        /// <summary>
        /// The input's name in the step's InputOutputDescription.
        /// </summary>
        public const string DelimitedTextInputName = "Delimited text";
    }
}
