namespace Morph.CSContracts.Conditions
{
    /// <summary>
    /// Explicit values keep stored numbers stable; Unknown is the zero default.
    /// </summary>
    public enum ConditionValueDataType
    {
        Unknown     = 0, 
        Text        = 1,
        Number      = 2,
        Date        = 3,
        DateTime    = 4,
        UUID        = 5,
        // Values of another type; ConditionIn lets such lists pass its compatibility check.
        Other       = 6,
        // Values the condition value editor edits as plain text (after the last).
        Boolean     = 7,
        Any         = 8
    }
}
