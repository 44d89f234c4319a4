using Morph.DataDrivers.FileManager.Progress;

namespace Morph.DataDrivers.FileManager
{
    /// <summary>
    /// interface for all file task that supply status
    /// </summary>
    public interface IHasFileTaskStatus
    {
        /// <summary>
        /// task status
        /// </summary>
        string StatusMessage { get; }

        /// <summary>
        /// Null when the byte count is not known for this task.
        /// </summary>
        long? BytesTransferred { get; }

        /// <summary>
        /// Null until file names have been set for the task.
        /// </summary>
        string[]? FileNames { get; }

        /// <summary>
        /// Replaces the value read back through StatusMessage.
        /// </summary>
        void SetStatus(string message);

        /// <summary>
        /// Sets the value read back through BytesTransferred.
        /// </summary>
        void SetBytesTransferred(long bytes);

        /// <summary>
        /// Sets the value read back through FileNames.
        /// </summary>
        void SetFileNames(string[] names);

        /// <summary>
        /// Passes a progress report to whoever observes this task.
        /// </summary>
        void NotifyProgressChanged(IFileTaskProgress e);
    }
}
