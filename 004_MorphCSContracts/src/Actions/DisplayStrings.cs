namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Texts of the column and row actions: validation messages, property names and the pieces their
    /// descriptions and documentation are joined from.
    /// </summary>
    public static class DisplayStrings
    {
        // Shared pieces.
        public const string NoConfigurationSuffix = " (no configuration)";
        public const string SentenceEnd = ".";
        public const string AndSeparator = " and ";
        public const string AndMoreSuffix = " and {0} more";
        public const string ColumnArticle = "column";

        // Rename columns.
        public const string ActionRename = "Rename ";
        public const string ActionAs = " as ";
        public const string FollowingChanges = " with the following changes:";
        public const string CurrentName = "Current name";
        public const string NewName = "New name";
        public const string RenameMissingNames = "Specify at least one column to rename.";
        public const string RenameSameSourceTarget = "The current name and the new name of a column must differ.";
        public const string PropertyName1 = "Current name";
        public const string PropertyName2 = "New name";
        public const string PropertySourceName = "Source column name";
        public const string PropertyTargetName = "Target column name";

        // Reorder columns.
        public const string ActionReorderColumn = "Reorder a column";
        public const string ActionReorderColumns = "Reorder {0} columns";
        public const string ActionReorderReadTo = "Reorder the columns according to the following rules:";

        // Remove empty rows.
        public const string SelectToRemoveRows = "Select which empty rows to remove.";
        public const string RemoveEmptyRows = "Remove empty rows";
        public const string RemoveBlankRows = "Remove blank rows";
        public const string RemoveRowsEmpty = "Remove empty rows";
        public const string RemoveRowsWhite = "Remove blank rows";
        public const string RemoveRowsTopBottom = " at the top and at the bottom of the table";
        public const string RemoveRowsTop = " at the top of the table";
        public const string RemoveRowsBottom = " at the bottom of the table";
        public const string RemoveRowsMore = " between the first and the last non-empty rows";
        public const string IgnoreRowsIfBlankInColumns = "Rows are considered empty regardless of the values in the following columns:";

        // Remove empty columns.
        public const string RemoveAllColumns = "Remove all columns where ";

        // Regular expression.
        public const string PropertyColumnName = "Column name";
        public const string PropertyNewColumnName = "New column name";
        public const string PropertyRegularExpression = "Regular expression";
        public const string PropertyDefaultValue = "Default value";
        public const string KeepAddColumn = "Keep ";
        public const string WithRegularExpressionPatternMatches = " and add the regular expression pattern matches as ";
        public const string DescriptionRegExpAction1 = "Add column ";
        public const string DescriptionRegExpAction2 = " with ";
        public const string DescriptionRegExpAction3 = " of the following regular expression in column ";
        public const string DescriptionRegExpAction4 = ":";
        public const string SearchFirstMatch = "the first match";
        public const string SearchAllMatches = "all matches";
        public const string MatchingIsCaseInsensitive = "Matching is case-insensitive.";
        public const string FirstMatchInColumn = "The first match found in the column is taken.";
        public const string CapturedExpressionsOnly = "Captured expressions only";
        public const string CapturedGroupsOnly = "Captured groups only";
        public const string CapturedExpressionsAndGroups = "Captured expressions and groups";
        public const string CapturedExpressionsPrefixed = "Captured expressions, prefixed";
        public const string FromAllMatchesInColumn = " are taken from all matches found in the column.";
        public const string WhenNoMatchFound = "When no match is found, ";
        public const string NoMatchFoundKeepOriginal = "the original value is kept.";
        public const string NoMatchFoundMakeEmpty = "the value is made empty.";
        public const string NoMatchFoundUseDefault = "the following default value is used:";
    }
}
