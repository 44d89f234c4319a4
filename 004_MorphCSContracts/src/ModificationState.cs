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
        // The names the work area and the action container read
        None = Unmodified,
        Pristine = Unmodified,
        Edited = Modified
    }
}
