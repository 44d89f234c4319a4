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
        public const string XmlInputFile = "InputFile";
        public const string XmlSeparator = "Separator";
        public const string XmlColumnNames = "ColumnNames";
        public const string XmlMaxLines = "MaxLines";
        public const string XmlTextEncoding = "TextEncoding";
        public const string XmlShowParsingErrors = "ShowParsingErrors";
        public const string XmlNumericValuesTreatmentOption = "NumericValuesTreatmentOption";
        public const string XmlColumnsDontHaveHeaders = "ColumnsDontHaveHeaders";
        public const string XmlSkipLines = "SkipLines";
        public const string XmlIgnoreQuoting = "IgnoreQuoting";
        public const string XmlLoadAllColumns = "LoadAllColumns";
        public const string XmlAddColumnsWhenRowsHaveMoreValuesThanHeaders = "AddColumnsWhenRowsHaveMoreValuesThanHeaders";
        public const string XmlDecimalSeparator = "DecimalSeparator";
        public const string XmlThousandSeparator = "ThousandSeparator";

        // Documentation texts.
        public const string DocImportFrom = "Import {0} from {1}";
        public const string DocAllColumns = "all columns";
        public const string DocColumn = "column";
        public const string DocADelimitedTextFile = "a delimited text file.";
        public const string DocDelimitedTextFiles = "delimited text files.";
        public const string DocDelimitedText = "delimited text";
        public const string DocImportOptions = "Import options: ";
        public const string DocListSeparator = ", ";
        public const string DocEncodingIs = "encoding is";
        public const string DocDecimal = ", decimal ";
        public const string DocSkippedLinesByFirstValueIn = ", skipped a number of lines specified by the first value in ";
        public const string DocSkipped = ", skipped ";
        public const string DocLine = "line";
        public const string DocNumberByFirstValueIn = "a number of {0} specified by the first value in ";
        public const string DocMaximumLinesLoaded = ", maximum lines loaded: ";
        public const string DocErroneousRowsLogged = ", erroneous rows recorded in log";
        public const string DocQuotingNotProcessed = ", quoted strings not processed as single fields";
        public const string DocColumnsAddedForExtraValues = ", columns added for rows with more values than headers";
        public const string DocNumericValuesTreatedAs = ", numeric values treated as ";
        public const string DocNoColumnNames = ", no column names in the first line";
        public const string DocPeriod = ".";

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
