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
        Other       = 6
    }
}
