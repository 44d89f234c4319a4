namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Property labels, messages and description texts of RunningTotalAction.
    /// </summary>
    public static class RunningTotalActionStrings
    {
        public const string Section = "Running total";
        public const string SectionNewColumnName = "New column name";
        public const string SectionTargetColumnName = "Column";
        public const string EmptyGroupColumns = "No columns to group by are specified.";

        // GetModeText picks these by the RunningTotalMode value's number, in the order of its members.
        public const string ModeRank = "rank of";
        public const string ModeSum = "running sum of";
        public const string ModeCount = "running count of";
        public const string ModeRankDescending = "descending rank of";
        public const string ModePercent = "running percent of";
    }

    /// <summary>
    /// Property labels and messages of RuleAction.
    /// </summary>
    public static class RuleActionStrings
    {
        public const string SectionWorkingColumn = "Column";
        public const string SectionDefaultValue = "Default value";
        public const string SectionRules = "Rules";
        public const string ErrorCannotUseKeepOriginalAndNewColumn = "Keeping the original value cannot be chosen when the result goes into a new column.";
    }

    /// <summary>
    /// Property labels of RunProgramAction.
    /// </summary>
    public static class RunProgramActionStrings
    {
        public const string SectionPathToProgram = "Path to program";
        public const string SectionWorkingDirectory = "Working directory";
    }
}
