using System.Collections.Generic;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// The texts of the rule steps (Rule, RuleCollection) and of the file commands (delete, rename or duplicate,
    /// copy or move; worded as FileCommandCopyMoveFile words its own), looked up by key. An unknown key gives the
    /// key itself.
    /// </summary>
    public static class ResourceUtil
    {
        private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
        {
            ["Msg_ConnectionMapRowIfAttributeName"] = "If",
            ["Msg_ThenCannotBeAConstantWithTheSameValueAsTheIf"] = "\"Then\" cannot be a constant with the same value as \"If\".",
            ["Msg_AtLeastOneRuleMustBeDefined"] = "At least one rule must be defined.",
            // {0}: "row" or "rows"; {1}: the duplicated rules.
            ["Msg_ConnectionMapRowUniquenessViolation"] = "Every rule must be unique; the following {0} occur more than once: {1}.",
            ["Val_Row"] = "row",
            ["Val_Rows"] = "rows",
            ["Msg_FileCommandFilePathDescription"] = "File path",
            ["Msg_FileCommandDestinationPathDescription"] = "Destination path",
            ["Msg_FileCommandNewNamePathDescription"] = "New name",
            ["Msg_FileCommandDeleteCommandDescription"] = "Delete file ",
            ["Msg_FileCommandRenameCommandDescription"] = "Rename file ",
            ["Msg_FileCommandCloneCommandDescription"] = "Duplicate file ",
            ["Msg_FileCommandCopyCommandDescription"] = "Copy file ",
            ["Msg_FileCommandMoveCommandDescription"] = "Move file ",
            ["Msg_FileCommandRenameToDescription"] = " to ",
            ["Msg_FileCommandCopyToCommandDescription"] = " to ",
            ["Msg_PeriodInDescription"] = ".",
            ["Msg_FileNotFoundActionDescription"] = "If the file does not exist, ",
            ["Msg_FileExistsActionDescription"] = "If the file already exists, ",
            ["Msg_DoNothingLower"] = "do nothing",
            ["Msg_HaltProjectExecutionLower"] = "halt the project execution",
            ["Msg_Overwrite"] = "overwrite it",
            ["Msg_DoNothing"] = "do nothing",
        };

        public static string GetString(string key)
        {
            return Texts.TryGetValue(key, out string text) ? text : key;
        }
    }
}
