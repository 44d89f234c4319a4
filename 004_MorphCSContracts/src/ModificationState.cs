namespace Morph.CSContracts
{
    /// <summary>
    /// Whether an action was added or changed since the project was read or last calculated.
    /// </summary>
    public enum ModificationState
    {
        Unmodified,
        Created,
        Modified,
        // The names the work area, the action container and the navigation list read
        None = Unmodified,
        Unchanged = Unmodified,
        Pristine = Unmodified,
        Edited = Modified
    }
}
