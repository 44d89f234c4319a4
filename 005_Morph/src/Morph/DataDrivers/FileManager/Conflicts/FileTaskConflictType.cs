namespace Morph.DataDrivers.FileManager.Conflicts
{
    /// <summary>
    /// Kind of conflict raised while a task runs. Each kind pairs with one of the On*Exists or
    /// On*NotFound option enums that configure it.
    /// </summary>
    public enum FileTaskConflictType
    {
        /// <summary>
        /// File was set to be deleted, but was missing on the server
        /// </summary>
        DeletedFileMissing,
        
        /// <summary>
        /// local file we want to upload exists already on the server
        /// </summary>
        UploadedFileExistsAlready,
        
        /// <summary>
        /// file we want to download locally exists already
        /// </summary>
        DownloadedFileExistsAlready,
        
        /// <summary>
        /// File we want to download is missing
        /// </summary>
        DownloadedFileMissing,
        
        /// <summary>
        /// we want to rename the remote file, but it already exists with the new name
        /// </summary>
        RenamedFileExistsAlready,
        
        /// <summary>
        /// file we want to rename is missing
        /// </summary>
        RenamedFileMissing,
        
        /// <summary>
        /// file we want to copy exists in destination already
        /// </summary>
        CopiedFileExistsAlready
    }
}
