namespace Morph.CSContracts.EditableDataset
{
    /// <summary>
    /// Clamp is the zero default; FailWithException raises an exception instead.
    /// </summary>
    public enum OnEditOutOfBoundsBehaviour
    {
        /// <summary>
        /// Move the position of the indexing to the affected bound.
        /// </summary>
        Clamp,

        /// <summary>
        /// Stop working and raise an exception.
        /// </summary>
        FailWithException
    }
}
