namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Texts and XML names shared by the keep/remove, label-columns and Jira command actions
    /// (imported with "using static").
    /// </summary>
    public static class StringConstantsResources
    {
        // XML element and attribute names.
        public const string S_ColumnNames = "ColumnNames";
        public const string S_CompareAllColumns = "CompareAllColumns";
        public const string S_Mode = "Mode";
        public const string S_FailIfColumnsNotFound = "FailIfColumnsNotFound";
        public const string S_MatchingColumns = "MatchingColumns";
        public const string S_TextSeparator = "TextSeparator";
        public const string S_Connection = "Connection";
        public const string S_Command = "Command";
        public const string S_CommandType = "CommandType";

        // Singular nouns passed to QuantityString.
        public const string S_Column = "column";
        public const string S_Row = "row";

        public const string S_MustSpecifyColums = "At least one column must be specified";

        /// <summary>
        /// Image name suffix of the keep/remove actions in remove mode (the action type name plus
        /// this suffix names the icon).
        /// </summary>
        public const string S_RemoveMatching_KR = "Remove";
    }
}
