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
        // A literal value, as the server journal filters name it.
        Constant = Value,
    }
}
