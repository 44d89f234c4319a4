namespace Morph.DataDrivers.FileManager.Conflicts;

    /// <summary>
    /// Answer to a conflict raised while a task runs. TryIgnoreFailure and Skip mean the same
    /// thing. Order is implicit, so reordering changes the integer values.
    /// </summary>
    public enum FileTaskConflictResolution
    {
        /// <summary>
        /// try ignoring failure
        /// </summary>
        TryIgnoreFailure,
        
        /// <summary>
        /// skip failure - equivalent to try ignore failure but under a different name
        /// </summary>
        Skip,
        
        /// <summary>
        /// abort
        /// </summary>
        Abort,
        
        /// <summary>
        /// fail
        /// </summary>
        Fail,

        /// <summary>
        /// the file goes under the first name its folder has free, beside the one it met
        /// </summary>
        Rename
    }
