namespace Morph.DataDrivers.FileManager
{
    /// <summary>
    /// Lifecycle of a FileTask. Members have no explicit values, so reordering them changes the
    /// integer behind each state.
    /// </summary>
    public enum FileTaskState
    {
        /// <summary>
        /// task created
        /// </summary>
        Created,

        /// <summary>
        /// task running
        /// </summary>
        Running,

        /// <summary>
        /// task completed
        /// </summary>
        Completed,

        /// <summary>
        /// error /aborted
        /// </summary>
        Error,

        /// <summary>
        /// any user input required
        /// </summary>
        UserActionRequired
    }
}
