using Morph.DataDrivers.FileTransfer.Models;

namespace Morph.DataDrivers.FileManager.Progress
{
    /// <summary>
    /// One progress report for a task. Every field is nullable, so consumers must handle missing
    /// values.
    /// </summary>
    public interface IFileTaskProgress
    {
        /// <summary>
        /// current item number: 0 - if no items, 1 - 1st item, 2 - 2nd item, 3 - 3rd item, == TotalItems on the last one.
        /// Can be /null/ in the following cases:
        /// - this operation was interrupted
        /// - this progress description relates to some other parallel operation that is not of the same task
        /// </summary>
        int? CurrentItemNumber { get; }

        /// <summary>
        /// Total number of items being processed in scope of this task. Note that it is possible for these numbers to fluctuate a bit,
        /// especially for downloads, because some of the files may not be possible to download. The /No files to download/ message will mark
        /// the state when no items were downloaded at all. This does not mean that there was nothing to download, just that items count in was wrong.
        /// In general, however, these number should be pretty accurate.
        /// </summary>
        int? TotalItems { get; }

        /// <summary>
        /// current item may not have a name (such as in the case of no name listing), in which case this value will be null
        /// </summary>
        string? CurrentName { get; }

        /// <summary>
        /// Total number of bytes transferred so far. May or may not be available for every file manager depending on its capabilities.
        /// Local file managers normally have this field as null, while cloud file managers usually have this number available.
        /// A good practice is to rely on it showing up on the UI, but make inferences about which file manager you're using based on what
        /// you're seeing.
        /// Note that there may be cases when this value will be null although it's known at the time of the progress published.
        /// </summary>
        long? TotalBytesTransferred { get; }
    }
}
