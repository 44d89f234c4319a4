namespace Morph.CSContracts.RareLimiting
{
    /// <summary>
    /// When implemented by a data connector, allows that connector to seamlessly restore
    /// its in-memory state when it is deserialized.
    /// </summary>
    public interface IUpdateableState<T>
    {
        /// <summary>
        /// Updates inmemory state with the passed new value
        /// </summary>
        /// <param name="object">the new value</param>
        void UpdateState(T @object);
    }
}
