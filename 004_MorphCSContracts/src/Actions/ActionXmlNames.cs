namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// XML element and attribute names of RuleAction, RunProgramAction, RunningTotalAction, SalesforceExportColumn: Save writes and ReadOverride
    /// reads each under the same constant.
    /// </summary>
    public static class ActionXmlNames
    {
        public const string AddReplaceColumn = "AddReplaceColumn";
        public const string Arguments = "Arguments";
        public const string CaptureOutput = "CaptureOutput";
        public const string ColumnName = "ColumnName";
        public const string DefaultValue = "DefaultValue";
        public const string GroupColumns = "GroupColumns";
        public const string HaltIfExitCodeIsNotZero = "HaltIfExitCodeIsNotZero";
        public const string Mode = "Mode";
        public const string NewColumnName = "NewColumnName";
        public const string NoMatchOption = "NoMatchOption";
        public const string ProgramPath = "ProgramPath";
        public const string RankingType = "RankingType";
        public const string ResetInsideGroups = "ResetInsideGroups";
        public const string Rules = "Rules";
        public const string SalesforceColumnName = "SalesforceColumnName";
        public const string TargetColumnName = "TargetColumnName";
        public const string UseCalculatedArguments = "UseCalculatedArguments";
        public const string WorkingDirectory = "WorkingDirectory";
    }
}
