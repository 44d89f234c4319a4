using Morph.DataDrivers.FileManager.Locations;
using System.Threading;
using System.IO;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.CSContracts;

namespace Morph.DataDrivers.FileManager
{
    /// <summary>
    /// Every method returns a nullable FileTask, so a caller must handle null when no task was
    /// created.
    /// </summary>
    public interface IFileTaskBuilder
    {
        /// <summary>
        /// creates a file upload task
        /// </summary>
        /// <param name="location">connected remote file manager location instance</param>
        /// <param name="sourceFilePaths">list of files to upload</param>
        /// <param name="onUploadedFileExists">what to do when uploaded file exists already</param>
        /// <param name="token">cancellation token</param>
        /// <returns>instance of task</returns>
        FileTask? UploadFiles(ILocation location, string[] sourceFilePaths,
            OnUploadedFileExists onUploadedFileExists, CancellationToken token);

        /// <summary>
        /// creates a file stream upload task
        /// </summary>
        /// <param name="location">connected remote file manager location instance</param>
        /// <param name="sourceFileStream">source file content as a stream</param>
        /// <param name="sourceFileName">source file name</param>
        /// <param name="onUploadedFileExists">what to do when uploaded file exists already</param>
        /// <param name="token">cancellation token</param>
        /// <returns></returns>
        FileTask? UploadFileStream(ILocation location, Stream sourceFileStream, string sourceFileName,
            OnUploadedFileExists onUploadedFileExists, CancellationToken token);

        /// <summary>
        /// creates a file rename task
        /// </summary>
        /// <param name="location">connected remote file manager location instance</param>
        /// <param name="oldFileName">old file name</param>
        /// <param name="newFileName">new file name</param>
        /// <param name="token">cancellation token</param>
        /// <returns></returns>
        FileTask? RenameFile(ILocation location, string oldFileName,
            string newFileName,
            CancellationToken token);
        
        /// <summary>
        /// creates a folder rename task
        /// </summary>
        /// <param name="location">connected remote file manager location instance</param>
        /// <param name="oldFolderName">old folder name</param>
        /// <param name="newFolderName">new folder name</param>
        /// <param name="token">cancellation token</param>
        /// <returns></returns>
        FileTask? RenameFolder(ILocation location, string oldFolderName, string newFolderName, CancellationToken token);
        
        /// <summary>
        /// creates a new folder
        /// </summary>
        /// <param name="location">connected remote file manager location instance</param>
        /// <param name="folderName">folder to be created</param>
        /// <param name="token">cancellation token</param>
        /// <returns></returns>
        FileTask? CreateFolder(ILocation location, string folderName, CancellationToken token);

        /// <summary>
        /// creates a folder deletion task
        /// </summary>
        /// <param name="location">connected remote file manager location instance</param>
        /// <param name="folderName">full name of the folder to delete</param>
        /// <param name="token">cancellation token</param>
        /// <returns></returns>
        FileTask? DeleteFolder(ILocation location, string folderName, CancellationToken token);

        /// <summary>
        /// creates a files download task
        /// </summary>
        /// <param name="location">connected remote file manager location instance</param>
        /// <param name="remoteFileNames">array of abolute remote file paths such as /folder/file.txt</param>
        /// <param name="localDestinationFolder">existing local folder to download files to</param>
        /// <param name="onConflict">what to do when file is missing or already exists in the destination local folder</param>
        /// <param name="token">When empty no cancellation can be performed</param>
        /// <returns></returns>
        FileTask? DownloadFiles(ILocation location, string[] remoteFileNames,
            string localDestinationFolder, OnDownloadedFileExists onConflict = OnDownloadedFileExists.Ask,
            CancellationToken token = default(CancellationToken));

        /// <summary>
        /// downloads
        /// </summary>
        /// <param name="location"></param>
        /// <param name="remoteFileName"></param>
        /// <param name="targetStream"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        FileTask? DownloadFileStream(ILocation location, string remoteFileName, Stream targetStream,
            CancellationToken token);

        /// <summary>
        /// creates a files deletion task
        /// </summary>
        /// <param name="location">connected remote file manager location instance</param>
        /// <param name="remoteFileNames">array of remote file names</param>
        /// <param name="onDeletedFileNotFound">whether to skip or fail if file was to be deleted, but was not found</param>
        /// <param name="token">cancellation token</param>
        /// <returns></returns>
        FileTask? DeleteFiles(ILocation location, string[] remoteFileNames,
            OnDeletedFileNotFound onDeletedFileNotFound,
            CancellationToken token);

        /// <summary>
        /// creates a files compression task
        /// </summary>
        /// <param name="location"></param>
        /// <param name="fileNames">list of paths to files that need to be compressed into one archive</param>
        /// <param name="resultingArchiveName">resulting archive name</param>
        /// <param name="collisionResolution">how to treat file name collisions during compression</param>
        /// <param name="token">cancellation token, use default to not provide one</param>
        /// <returns></returns>
        FileTask? ZipFiles(ILocation location, string[] fileNames, string resultingArchiveName, ZipFileCollisionResolution collisionResolution = ZipFileCollisionResolution.Rename, CancellationToken token = default);

        /// <summary>
        /// creates a folder compression task
        /// </summary>
        /// <param name="location"></param>
        /// <param name="sourceFolder">source folder, such as /myfolder </param>
        /// <param name="resultingArchiveName">resulting archive name</param>
        /// <param name="token">cancellation token, use default to not provide one</param>
        /// <returns></returns>
        FileTask? ZipFolder(ILocation location, string sourceFolder, string resultingArchiveName, CancellationToken token = default);

        /// <summary>
        /// creates a file unzip task
        /// </summary>
        /// <param name="location"></param>
        /// <param name="sourceArchiveName">source archive name, absolute path</param>
        /// <param name="targetFolder">target folder name, absolute path</param>
        /// <param name="collisionOption">how to behave when target file exists in the target local folder</param>
        /// <param name="token">cancellation token, use default to not provide one</param>
        /// <returns></returns>
        FileTask? UnzipFile(ILocation location, string sourceArchiveName, string targetFolder,
            FileExistsOptionWithRename collisionOption, CancellationToken token = default);

        /// <summary>
        /// creates a folder copy task
        /// </summary>
        /// <param name="location"></param>
        /// <param name="destinationFolderLocation"></param>
        /// <param name="folderName"></param>
        /// <param name="collisionOption"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        FileTask? CopyFolder(ILocation location, ILocation destinationFolderLocation, string folderName,
            OnCopiedFileExists collisionOption, CancellationToken token);

        /// <summary>
        /// creates a copy of the list of files
        /// </summary>
        /// <param name="location"></param>
        /// <param name="destinationLocation"></param>
        /// <param name="sourceFilePaths"></param>
        /// <param name="collisionOption"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        FileTask? CopyListOfFiles(ILocation location, ILocation destinationLocation, string[] sourceFilePaths,
        OnCopiedFileExists collisionOption, CancellationToken token);

        /// <summary>
        /// creates a folder upload task
        /// </summary>
        /// <param name="location">connected remote file manager location instance</param>
        /// <param name="sourceFolderPath"></param>
        /// <param name="onUploadedFolderExists">what to do when uploaded folder exists already</param>
        /// <param name="token">cancellation token, use default to not provide one</param>
        /// <returns></returns>
        FileTask? UploadFolder(ILocation location, string sourceFolderPath,
            OnUploadedFolderExists onUploadedFolderExists = OnUploadedFolderExists.Overwrite, CancellationToken token = default);

        /// <summary>
        /// downloads uploaded folder
        /// </summary>
        /// <param name="location"></param>
        /// <param name="localDestinationFolder">destination folder on local file system</param>
        /// <param name="sourceFolderName">source folder name on server</param>
        /// <param name="onConflict">what to do when file is missing or already exists in the destination local folder and Ask is
        /// passed as a value for this param</param>
        /// <param name="token">cancellation token</param>
        /// <returns></returns>
        FileTask? DownloadFolder(ILocation location, string localDestinationFolder, string sourceFolderName,
            OnDownloadedFolderExists onConflict = OnDownloadedFolderExists.Overwrite, CancellationToken token = default);
    }
}
