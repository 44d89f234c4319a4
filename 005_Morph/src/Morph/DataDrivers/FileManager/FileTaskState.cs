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
        UserActionRequired,

        /// <summary>
        /// task cancelled (the server file manager checks for it; this engine ends a cancelled task as Completed with
        /// IsCancelled on its result)
        /// </summary>
        Cancelled,

        /// <summary>
        /// The server file manager names a completed task by its outcome.
        /// </summary>
        Ok = Completed,

        /// <summary>
        /// The server file manager names a task that ended in an error failed.
        /// </summary>
        Failed = Error
    }
}
