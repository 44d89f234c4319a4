namespace Morph.CSContracts.Conditions
{
    /// <summary>
    /// Source of a condition's compared value; members numbered from zero.
    /// </summary>
    public enum ConditionValueType
    {
        Value = 0,
        Parameter,
        FirstValue,
        Null,
        // The current date and time, which the condition value editor offers when asked to (after the last).
        Now,
        // A literal value, as the server journal filters name it.
        Constant = Value,
    }
}
