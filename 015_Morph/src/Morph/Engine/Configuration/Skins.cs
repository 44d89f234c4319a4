namespace Morph.Engine.Configuration
{
    /// <summary>
    /// Messages of the engine's rule evaluation (RuleEvaluator).
    /// </summary>
    internal static class Skins
    {
        /// <summary>Keep original value chosen for rows that match no rule while the rule action makes a new column.</summary>
        internal static string MassEval_NoMatchRetainOnNewCol => "A new column has no original value to keep for rows that match no rule.";

        /// <summary>A row that no rule of the rule action matches.</summary>
        internal static string MassEval_NoRuleMatch => "No rule matches the row.";
    }
}
