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
        Error = CalculatedFailure,
        // The name the action details and action views read for a failed calculation
        Failed = CalculatedFailure,
        // A calculation stopped by the user (the action details read it); set by nothing yet
        Cancelled = 3,
        // The names the work area reads: an action not calculated yet waits for a run (Pending) or for a refresh of
        // its output (NeedsRefresh); a failed calculation marks it invalid
        Pending = NotCalculated,
        NeedsRefresh = NotCalculated,
        Invalid = CalculatedFailure,
        // A calculation under way (the table view shows that it is ongoing); set by nothing yet
        Running = 4
    }
}
