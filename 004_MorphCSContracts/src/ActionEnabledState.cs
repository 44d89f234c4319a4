namespace Morph.CSContracts
{
    /// <summary>
    /// Whether an action runs: Disabled is the user's choice saved with the project; the temporary states last for
    /// the current session only.
    /// </summary>
    public enum ActionEnabledState
    {
        Enabled,
        Disabled,
        EnabledTemporarily,
        DisabledTemporarily,
        // Set by nothing; the work area lets an action in either state be enabled or disabled for good
        Temporary,
        Invalid,
        // The names the action container gives the temporary states (its disable and enable temporarily commands)
        SkippedToEnd = DisabledTemporarily,
        SkippedFromBeginning = EnabledTemporarily,
        // The names the action details read: runs this time only (enabled for the session), never runs (disabled)
        RunOnce = EnabledTemporarily,
        RunNever = Disabled,
        // Read by the action details ("only for each run"); set by nothing
        RunOnForEachRunOnly = 6,
        // The names the action icons read: disabled for good by the user, skipped for this session, enabled for
        // this session
        ExplicitlyDisabled = Disabled,
        SkippedInCheckpoint = DisabledTemporarily,
        TemporarilyEnabled = EnabledTemporarily
    }
}
