namespace Morph.CSContracts
{
    /// <summary>
    /// Description and documentation texts of the reorder-columns-with-list and PowerShell actions.
    /// </summary>
    public static partial class Strings
    {
        public const string ActionReorderColumnsWithList = "Reorder columns in the order of the names listed in column ";
        public const string ActionWithListInTable = " of table ";
        public const string ActionReorderColumnsWithListNotInList = ".";
        public const string ActionReorderColumnsWithListNotInListExplanation = "Columns that are not in the list ";
        public const string ActionReorderColumnsWithListNotInListPreserve = "keep their positions.";
        public const string ActionReorderColumnsWithListNotInListMoveLeft = "are moved to the left.";
        public const string ActionReorderColumnsWithListNotInListMoveRight = "are moved to the right.";

        public const string Commands = "Commands";
        public const string ExecuteZeroOrMorePowerShellCommandsFromParametersAndFile = "Execute PowerShell commands";
    }
}
