namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Names shared by the export steps (ExportDelimitedTextAction, ExportExcelAction): the XML element and
    /// attribute names their Save writes and ReadOverride reads back (so each must stay a valid XML name), the
    /// property labels their validation and documentation show, and the texts and patterns of the Excel name
    /// checks.
    /// </summary>
    public static class ActionPropertyNames
    {
        // XML element and attribute names, also used as property labels.
        public const string _FileName = "FileName";
        public const string _Separator = "Separator";
        public const string _Encoding = "Encoding";
        public const string _DecimalSeparator = "DecimalSeparator";
        public const string _WrapTextMode = "WrapTextMode";
        public const string _DontWriteColumnHeaders = "DontWriteColumnHeaders";
        public const string _PreserveFormatting = "PreserveFormatting";
        public const string _ExportFileMode = "ExportFileMode";
        public const string _DontWriteBom = "DontWriteBom";
        public const string _FileExistsOption = "FileExistsOption";
        public const string _WorksheetName = "WorksheetName";
        public const string _ExportMode = "ExportMode";
        public const string _CreateNamedRange = "CreateNamedRange";
        public const string _RangeName = "RangeName";
        public const string _CreateTable = "CreateTable";
        public const string _TableName = "TableName";

        // Labels.
        public const string _File = "file";
        public const string _Output = "Output";
        public const string _Worksheet = "worksheet";
        public const string _WrapTextWithQuotes = "Wrap with quotes";
        public const string _Name = "name";

        // Excel name checks: messages and patterns.
        public const string _NamedRangeTableNamesMustNotMatch = "The named range and the table must have different names.";
        public const string _NameTooLong = "Worksheet name may not be longer than 31 characters.";
        public const string _NameWithInvalidChars = "Worksheet name may not contain any of the following characters:  \\  /  ?  *  :  [  ]";
        /// <summary>
        /// Followed by the property label (RangeName or TableName) and one of the texts below.
        /// </summary>
        public const string _InvalidNamePrefix = "Invalid ";
        public const string _NameTooLong31 = ": the name may not be longer than 255 characters.";
        public const string _NameNotAllowed = ": the name must begin with a letter, an underscore or a backslash and may contain only letters, digits, underscores, periods and backslashes.";
        public const string _NameNotAllowed47 = ": the name may not be a cell reference (such as A1 or R1C1), nor R or C.";
        /// <summary>
        /// A letter, underscore or backslash first, then letters, digits, underscores, periods and backslashes.
        /// </summary>
        public const string _RangeAndTableNameRegex = @"^[\p{L}_\\][\p{L}\p{Nd}_.\\]*$";
        /// <summary>
        /// A cell reference in A1 style: one to three letters and a row number.
        /// </summary>
        public const string _Match1Cl1 = @"^[A-Za-z]{1,3}[0-9]+$";
        /// <summary>
        /// The single letters R and C (row and column in R1C1 style).
        /// </summary>
        public const string _Match17 = @"^[RrCc]$";
        /// <summary>
        /// A cell, row or column reference in R1C1 style (R1C1, R2, C16).
        /// </summary>
        public const string _MatchR162C1627 = @"^([Rr][0-9]*[Cc][0-9]*|[Rr][0-9]+|[Cc][0-9]+)$";
    }
}
