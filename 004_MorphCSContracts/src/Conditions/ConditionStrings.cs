namespace Morph.CSContracts.Conditions;

/// <summary>
/// Display texts of the condition tree that are not built from a condition's value (the other
/// conditions write theirs inline, such as "IS FALSE").
/// </summary>
public static class ConditionStrings
{
    public const string Value1IsTrue = "IS TRUE";

    /// <summary>
    /// Shown in place of the column name of a custom-expression condition.
    /// </summary>
    public const string CustomExpression = "(custom expression)";

    /// <summary>
    /// Shown while a condition has no column.
    /// </summary>
    public const string UnspecifiedColumn = "(no column)";
}
