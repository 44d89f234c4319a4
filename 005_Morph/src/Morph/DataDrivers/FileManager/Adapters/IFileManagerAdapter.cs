/*
 * Contract for the backend that carries out file-manager operations on one location: file and
 * stream transfers, renames, deletes, folder work, zipping, copying and listing.
 * ILocation.CreateAdapterFor hands one out for a given FileTask. Every operation returns a Task,
 * and conflict behaviour is passed in as the Conflicts enums rather than chosen here. Being
 * IDisposable, an adapter holds resources its caller must release once the task is done.
 */
using System.Threading.Tasks;
using Morph.CSContracts.Capabilities;
using Morph.DataDrivers.FileTransfer.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.CSContracts;
using Morph.DataDrivers.FileManager.Locations;

namespace Morph.DataDrivers.FileManager.Adapters;

public interface IFileManagerAdapter:IDisposable
{
    /// <summary>
    ///     registers the Download task
    /// </summary>
    Task DownloadFiles(
        string[] remoteFilenames, OnDownloadedFileExists onDownloadedFileExists, string localDestinationFolder);
    
    /// <summary>
    ///     registers the download task
    /// </summary>
    Task DownloadFileStream(
        string remoteFileName, Stream targetStream
    );

    /// <summary>
    ///     rename file local task
    /// </summary>
    Task RenameFile(string oldFileName, string newFileName);

    /// <summary>
    ///     registers the deletion task
    /// </summary>
    Task DeleteFiles(string[] remoteFileNames, OnDeletedFileNotFound onDeletedFileNotFound);

    /// <summary>
    ///     uploads local files
    /// </summary>
    Task UploadFiles(string[] sourceFilePaths,
        OnUploadedFileExists onUploadedFileExists,
        string destinationFolder);

    /// <summary>
    ///     upload file stream
    /// </summary>
    Task UploadFileStream(Stream sourceFileStream, string sourceFileName, OnUploadedFileExists onUploadedFileExists, string destinationFolder);

    /// <summary>
    ///     create folder
    /// </summary>
    Task CreateFolder(string folderName);

    /// <summary>
    ///     delete folder
    /// </summary>
    Task DeleteFolder(string folderName);

    /// <summary>
    ///     rename folder
    /// </summary>
    Task RenameFolder(string oldFolderName, string newFolderName);

    /// <summary>
    /// Lists files and folders; unlike ILocation.List, it takes no cancellation token.
    /// </summary>
    Task<ListCloudFilesResult> List();
    
    /// <summary>
    /// Reports the FileManagerCapability values this backend offers as a set, so a capability
    /// appears at most once.
    /// </summary>
    Task<ISet<FileManagerCapability>> GetCapabilities(CancellationToken cancellationToken);

    /// <summary>
    /// Packs the named files into one archive; collisionResolution decides what happens when two
    /// entries would share a name.
    /// </summary>
    Task ZipFiles(string[] fileNames, string resultingArchiveName, ZipFileCollisionResolution collisionResolution);

    Task ZipFolder(string folderName, string resultingArchiveName);

    /// <summary>
    /// Extracts an archive into targetFolder; collisionOption governs files already present there,
    /// including renaming.
    /// </summary>
    Task UnzipFile(string sourceArchiveName, string targetFolder, FileExistsOptionWithRename collisionOption);

    /// <summary>
    /// The destination is another ILocation, so a copy can go to a different location than the
    /// source.
    /// </summary>
    Task CopyFolder(ILocation destinationFolderLocation, string folderName,
        OnCopiedFileExists collisionOption);
    
    Task CopyListOfFiles(ILocation destinationLocation, string[] sourceFilePaths,
        OnCopiedFileExists collisionOption);

    /// <summary>
    /// Takes the source location explicitly, together with a folder path on it and a local
    /// destination folder.
    /// </summary>
    Task DownloadFolder(ILocation sourceLocation, string sourceFolderPath, string localDestinationFolder, OnDownloadedFolderExists onDownloadedFolderExists);

    /// <summary>
    /// Takes the source location and folder path explicitly; onUploadedFolderExists decides whether
    /// existing files are overwritten or only missing ones are copied.
    /// </summary>
    Task UploadFolder(ILocation sourceFolderLocation, string sourceFolderPath,
        OnUploadedFolderExists onUploadedFolderExists);
}
