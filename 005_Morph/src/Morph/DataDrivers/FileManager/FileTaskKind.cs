namespace Morph.DataDrivers.FileManager
{
    /// <summary>
    /// Identifies which operation a FileTask performs. Members have no explicit values, so their
    /// integers follow declaration order; add new kinds at the end so stored or compared values
    /// keep their meaning.
    /// </summary>
    public enum FileTaskKind
    {
        /// <summary>
        /// not defined
        /// </summary>
        Unspecified,

        /// <summary>
        /// list files/folders
        /// </summary>
        List,

        /// <summary>
        /// get connected file manager capabilities
        /// </summary>
        GetCaps,

        /// <summary>
        /// delete files and/or folders
        /// </summary>
        DeleteFiles,

        /// <summary>
        /// upload files
        /// </summary>
        UploadFiles,

        /// <summary>
        /// rename file
        /// </summary>
        RenameFile,

        /// <summary>
        /// rename folder
        /// </summary>
        RenameFolder,

        /// <summary>
        /// create folder
        /// </summary>
        CreateFolder,

        /// <summary>
        /// delete folder
        /// </summary>
        DeleteFolder,

        /// <summary>
        /// download files
        /// </summary>
        DownloadFiles,

        /// <summary>
        /// download file stream
        /// </summary>
        DownloadFileStream,

        /// <summary>
        /// zip files
        /// </summary>
        ZipFiles,

        /// <summary>
        /// zip a folder
        /// </summary>
        ZipFolder,

        /// <summary>
        /// unzip a file
        /// </summary>
        UnzipFile,

        /// <summary>
        /// copy a folder
        /// </summary>
        CopyFolder,
        
        /// <summary>
        /// copy a list of files
        /// </summary>
        CopyListOfFiles,

        /// <summary>
        /// download a folder
        /// </summary>
        DownloadFolder,

        /// <summary>
        /// upload a folder
        /// </summary>
        UploadFolder
    }
}
