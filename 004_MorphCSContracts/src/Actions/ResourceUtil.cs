using System.Collections.Generic;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// The texts of the rule steps (Rule, RuleCollection), looked up by key. An unknown key gives the key
    /// itself.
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
        };

        public static string GetString(string key)
        {
            return Texts.TryGetValue(key, out string text) ? text : key;
        }
    }
}
