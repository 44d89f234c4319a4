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
        DisabledTemporarily
    }
}
