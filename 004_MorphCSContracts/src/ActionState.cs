namespace Morph.CSContracts
{
    /// <summary>
    /// The calculation state of an action. The second names stand for the same states (None = NotCalculated,
    /// Calculated = CalculatedSuccess, Error = CalculatedFailure).
    /// </summary>
    public enum ActionState
    {
        NotCalculated,
        CalculatedSuccess,
        CalculatedFailure,
        None = NotCalculated,
        Calculated = CalculatedSuccess,
        Error = CalculatedFailure
    }
}
