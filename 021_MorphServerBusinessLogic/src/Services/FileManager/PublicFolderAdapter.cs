/*
 * Serves a space's public folder by turning location-relative paths into physical paths through
 * the computing agent resolved for the space, then calling that agent's file system to check, list
 * and change entries. The agent is resolved again on each call, and stream upload also takes an
 * agent lease for the push itself. A relative path is the location path with trailing slashes
 * trimmed, then a slash and the name, or just the name at the root. Changes check existence first,
 * so a missing source or an occupied destination raises an exception before anything is touched.
 * Path-based transfers and folder transfer operations throw NotSupportedException.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Capabilities;
using Morph.DataDrivers.FileManager.Attributes;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Adapters;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;
using Morph.Server.FSLogic.Models;
using Morph.Server.BusinessLogic.Interfaces;
using Serilog;

namespace Morph.Server.BusinessLogic.Services.FileManager
{
    /// <summary>
    /// File manager adapter for <see cref="PublicFolderLocation"/>.
    /// Extends <see cref="FileManagerAdapter"/> and overrides the abstract Core methods,
    /// routing file system operations through the space's configured computing agent
    /// (<see cref="IComputingAgentResolvingService"/>).
    /// </summary>
    public class PublicFolderAdapter : FileManagerAdapter
    {
        /// <summary>
        /// Location whose Path prefixes joined relative paths and whose ShowHiddenFiles flag is
        /// passed on to directory browsing.
        /// </summary>
        private readonly PublicFolderLocation _location;
        /// <summary>
        /// Space handed to the resolving service to pick the computing agent.
        /// </summary>
        private readonly IServerSpace _space;
        /// <summary>
        /// Base path passed as the first argument of each MapPathAsync call, together with a
        /// relative path.
        /// </summary>
        private readonly string _basePath;
        private readonly IComputingAgentResolvingService _computingAgentResolvingService;


        /// <summary>
        /// The null checks run after the base constructor, which receives initiator and location as
        /// given.
        /// </summary>
        public PublicFolderAdapter(FileTask initiator, PublicFolderLocation location, IServerSpace space, string basePath, IComputingAgentResolvingService computingAgentResolvingService) : base(initiator, location)
        {
            if (location == null) throw new ArgumentNullException(nameof(location));
            if (space == null) throw new ArgumentNullException(nameof(space));
            if (basePath == null) throw new ArgumentNullException(nameof(basePath));
            if (computingAgentResolvingService == null) throw new ArgumentNullException(nameof(computingAgentResolvingService));
            _location = location;
            _space = space;
            _basePath = basePath;
            _computingAgentResolvingService = computingAgentResolvingService;
        }


        /// <summary>
        /// Resolves the agent and maps the relative path exactly as passed, with no location path
        /// prefix; only DeleteFolderCore calls it.
        /// </summary>
        private async Task<string> MapToPhysicalPath(string relativePath, CancellationToken token)
        {
            var agent = _computingAgentResolvingService.ResolveAgent(_space);

            return await agent.FileSystem.MapPathAsync(_basePath, relativePath, token);
        }

        #region List operations

        /// <summary>
        /// Maps the location's own path, which is empty at the root, and browses it. Each folder
        /// and file becomes an entry whose Path and Id are both the location-relative path.
        /// </summary>
        protected override async Task<ListCloudFilesResult> ListCore()
        {
            var agent = _computingAgentResolvingService.ResolveAgent(_space);

            var physicalPath = await agent.FileSystem.MapPathAsync(_basePath, _location.Path ?? string.Empty, Cancellation);

            // The null check comes first, so DirectoryExistsAsync is never called with a null
            // path; either failure reports DisplayPath rather than the physical path.
            if (physicalPath == null || !await agent.FileSystem.DirectoryExistsAsync(physicalPath, Cancellation))
                throw new DirectoryNotFoundException("Directory not found: " + _location.DisplayPath);

            // ShowHiddenFiles decides whether the agent includes hidden entries in the result.
            var browseResult = await agent.FileSystem.BrowseDirectoryAsync(physicalPath, _location.ShowHiddenFiles, Cancellation);

            var result = new ListCloudFilesResult
            {
                Path = _location.Path,
            };

            foreach (var folder in browseResult.Folders)
            {
                // Example: location path "data/" and folder "x" give "data/x", because TrimEnd
                // removes the slash before one is added back; an empty location path gives just
                // "x".
                var folderPath = string.IsNullOrEmpty(_location.Path)
                    ? folder.Name
                    : _location.Path.TrimEnd('/') + "/" + folder.Name;

                result.Folders.Add(new CloudFolderInfo
                {
                    Name = folder.Name,
                    Path = folderPath,
                    LastModified = folder.LastWriteTimeUtc,
                    IsHidden = folder.IsHidden,
                    Id = folderPath,
                });
            }

            foreach (var file in browseResult.Files)
            {
                var filePath = string.IsNullOrEmpty(_location.Path)
                    ? file.Name
                    : _location.Path.TrimEnd('/') + "/" + file.Name;

                // Extension is file.Extension passed through RemoveIfStartsWith with "."; the name
                // without extension is derived from the name and the unmodified extension; size,
                // time and hidden flag are copied as they are.
                result.Files.Add(new CloudFileInfo
                {
                    Name = file.Name,
                    Path = filePath,
                    Extension = StringUtil.RemoveIfStartsWith(file.Extension, "."),
                    NameWithoutExtension = NixBasedPathUtil.GetFileNameWithoutExtension(file.Name, file.Extension),
                    FileSizeBytes = file.Length,
                    LastModified = file.LastWriteTimeUtc,
                    IsHidden = file.IsHidden,
                    Id = filePath,
                });
            }

            return result;
        }

        #endregion


        #region Folder operations

        /// <summary>
        /// Joins the folder name under the location path, maps it, and throws IOException when
        /// either a folder or a file already occupies that path, so a new folder never lands on a
        /// file of the same name.
        /// </summary>
        protected override async Task CreateFolderCore(string folderName)
        {
            var agent = _computingAgentResolvingService.ResolveAgent(_space);

            var relativeUnderPath = string.IsNullOrEmpty(_location.Path)
                ? folderName
                : _location.Path.TrimEnd('/') + "/" + folderName;

            var physicalPath = await agent.FileSystem.MapPathAsync(_basePath, relativeUnderPath, Cancellation);

            if (await agent.FileSystem.DirectoryExistsAsync(physicalPath, Cancellation) ||
                await agent.FileSystem.FileExistsAsync(physicalPath, Cancellation))
                throw new IOException($"Destination file or folder '{folderName}' already exists.");

            await agent.FileSystem.DirectoryCreateDirectoryAsync(physicalPath, Cancellation);
        }

        /// <summary>
        /// Unlike CreateFolderCore and RenameFolderCore, folderPath is mapped as given without the
        /// location path in front. A missing folder raises DirectoryNotFoundException before any
        /// delete is attempted.
        /// </summary>
        protected override async Task DeleteFolderCore(string folderPath)
        {
            var physicalPath = await MapToPhysicalPath(folderPath, Cancellation);
            var agent = _computingAgentResolvingService.ResolveAgent(_space);

            if (!await agent.FileSystem.DirectoryExistsAsync(physicalPath, Cancellation))
                throw new DirectoryNotFoundException("Target folder not found.");

            await agent.FileSystem.DirectoryDeleteAsync(physicalPath, Cancellation);
        }

        /// <summary>
        /// Both names are joined under the location path and mapped before any check. The source
        /// must be an existing folder, and the destination must be neither a folder nor a file;
        /// otherwise DirectoryNotFoundException or IOException is thrown before DirectoryMoveAsync
        /// runs. Example: location path "a" with "old" and "new" maps "a/old" and "a/new".
        /// </summary>
        protected override async Task RenameFolderCore(string oldFolderName, string newFolderName)
        {
            var agent = _computingAgentResolvingService.ResolveAgent(_space);

            var basePath2 = _location.Path ?? string.Empty;
            var oldRelativePath = string.IsNullOrEmpty(basePath2)
                ? oldFolderName
                : basePath2.TrimEnd('/') + "/" + oldFolderName;
            var newRelativePath = string.IsNullOrEmpty(basePath2)
                ? newFolderName
                : basePath2.TrimEnd('/') + "/" + newFolderName;

            var oldPhysical = await agent.FileSystem.MapPathAsync(_basePath, oldRelativePath, Cancellation);
            var newPhysical = await agent.FileSystem.MapPathAsync(_basePath, newRelativePath, Cancellation);

            if (!await agent.FileSystem.DirectoryExistsAsync(oldPhysical, Cancellation))
                throw new DirectoryNotFoundException($"Source folder '{oldFolderName}' not found.");

            if (await agent.FileSystem.DirectoryExistsAsync(newPhysical, Cancellation) ||
                await agent.FileSystem.FileExistsAsync(newPhysical, Cancellation))
                throw new IOException($"Destination '{newFolderName}' already exists.");

            await agent.FileSystem.DirectoryMoveAsync(oldPhysical, newPhysical, Cancellation);
        }

        #endregion


        #region File operations

        /// <summary>
        /// Each name is mapped as given, without the location path, and deleted in array order.
        /// With TreatAsError, the first missing file throws FileNotFoundException and stops the
        /// loop, and files earlier in the array stay deleted. Any other option skips missing files.
        /// An empty array does nothing.
        /// </summary>
        protected override async Task DeleteFilesCore(string[] remoteFileNames, OnDeletedFileNotFound onDeletedFileNotFound)
        {
            var agent = _computingAgentResolvingService.ResolveAgent(_space);

            for (var i = 0; i < remoteFileNames.Length; i++)
            {
                var filePath = remoteFileNames[i];
                var physicalPath = await agent.FileSystem.MapPathAsync(_basePath, filePath, Cancellation);

                if (!await agent.FileSystem.FileExistsAsync(physicalPath, Cancellation))
                {
                    if (onDeletedFileNotFound == OnDeletedFileNotFound.TreatAsError)
                        throw new FileNotFoundException("File not found.", filePath);
                    continue;
                }

                await agent.FileSystem.FileDeleteAsync(physicalPath, Cancellation);
            }
        }

        /// <summary>
        /// Mirrors RenameFolderCore for files. The source must exist as a file, the destination
        /// must hold neither a file nor a folder, and FileMoveAsync runs only after both checks
        /// pass.
        /// </summary>
        protected override async Task RenameFileCore(string oldFileName, string newFileName)
        {
            var agent = _computingAgentResolvingService.ResolveAgent(_space);

            var basePath2 = _location.Path ?? string.Empty;
            var oldRelativePath = string.IsNullOrEmpty(basePath2)
                ? oldFileName
                : basePath2.TrimEnd('/') + "/" + oldFileName;
            var newRelativePath = string.IsNullOrEmpty(basePath2)
                ? newFileName
                : basePath2.TrimEnd('/') + "/" + newFileName;

            var oldPhysical = await agent.FileSystem.MapPathAsync(_basePath, oldRelativePath, Cancellation);
            var newPhysical = await agent.FileSystem.MapPathAsync(_basePath, newRelativePath, Cancellation);

            if (!await agent.FileSystem.FileExistsAsync(oldPhysical, Cancellation))
                throw new FileNotFoundException($"Source file '{oldFileName}' not found.");

            if (await agent.FileSystem.FileExistsAsync(newPhysical, Cancellation) ||
                await agent.FileSystem.DirectoryExistsAsync(newPhysical, Cancellation))
                throw new IOException($"Destination '{newFileName}' already exists.");

            await agent.FileSystem.FileMoveAsync(oldPhysical, newPhysical, Cancellation);
        }

        #endregion


        #region Upload operations

        /// <summary>
        /// Joins sourceFileName under the location path and maps it. TreatAsError with an existing
        /// file throws IOException. Rename with an existing file switches to a free name in the
        /// same folder. Any other option, or no existing file, pushes to the mapped path as it is.
        /// </summary>
        protected override async Task UploadFileStreamCore(Stream sourceFileStream, string sourceFileName, OnUploadedFileExists onUploadedFileExists, string destinationFolder)
        {
            var relativeUnderPath = string.IsNullOrEmpty(_location.Path)
                ? sourceFileName
                : _location.Path.TrimEnd('/') + "/" + sourceFileName;

            var agent = _computingAgentResolvingService.ResolveAgent(_space);
            var physicalPath = await agent.FileSystem.MapPathAsync(_basePath, relativeUnderPath, Cancellation);

            if (await agent.FileSystem.FileExistsAsync(physicalPath, Cancellation) &&
                onUploadedFileExists == OnUploadedFileExists.TreatAsError)
                throw new IOException($"File '{sourceFileName}' already exists in the destination folder.");

            // Rename (KeepBoth): an upload that meets a file is stored beside it, under the first name the folder has free.
            if (onUploadedFileExists == OnUploadedFileExists.Rename && await agent.FileSystem.FileExistsAsync(physicalPath, Cancellation))
            {
                // Cuts the file name off the relative path to keep its parent prefix. Example:
                // location path "reports/" with "a.csv" gives "reports/a.csv"; length 13 minus 5
                // keeps "reports/". At the root the prefix is an empty string.
                var parentPath = relativeUnderPath.Substring(0, relativeUnderPath.Length - sourceFileName.Length);
                // Each candidate name from FreeFileNameAsync is tested by mapping parent plus
                // candidate and asking the agent whether a file exists there; the chosen name is
                // then mapped again for the push.
                var freeName = await FreeFileNameAsync(sourceFileName, async name =>
                    await agent.FileSystem.FileExistsAsync(await agent.FileSystem.MapPathAsync(_basePath, parentPath + name, Cancellation), Cancellation));
                physicalPath = await agent.FileSystem.MapPathAsync(_basePath, parentPath + freeName, Cancellation);
            }

            // The push goes through the agent held by a lease rather than the one resolved above.
            // The using declaration releases the lease when the method ends, after
            // PushFileCreateStream completes or throws.
            using var lease = _computingAgentResolvingService.AcquireAgentLease(_space);
            await lease.Resource.FileSystem.PushFileCreateStream(physicalPath, sourceFileStream, Cancellation);
        }

        /// <summary>
        /// Only stream upload is offered; path-based upload always throws NotSupportedException.
        /// </summary>
        protected override Task UploadFilesCore(string[] sourceFilePaths, OnUploadedFileExists onUploadedFileExists, string destinationFolder)
        {
            throw new System.NotSupportedException("Public folder does not support file-path based upload. Use stream upload.");
        }

        #endregion


        #region Download operations

        /// <summary>
        /// Throws NotSupportedException, with a message that names IServerFileRetrieverService as
        /// the place public-folder downloads are handled.
        /// </summary>
        protected override Task DownloadFileStreamCore(string remoteFileName, Stream targetStream)
        {
            throw new System.NotSupportedException(
                "Public-folder download is handled by the service layer via IServerFileRetrieverService. " +
                "This adapter method should not be called.");
        }

        /// <summary>
        /// File-path download is not offered and throws NotSupportedException.
        /// </summary>
        protected override Task DownloadFilesCore(string[] remoteFilenames, OnDownloadedFileExists onDownloadedFileExists, string localDestinationFolder)
        {
            throw new System.NotSupportedException("Public folder does not support file-path based download. Use stream download.");
        }

        #endregion


        #region Folder sync-style operations

        /// <summary>
        /// Folder download, folder copy and folder upload all throw NotSupportedException for this
        /// location.
        /// </summary>
        protected override Task DownloadFolderCore(ILocation sourceLocation, string localDestinationFolder, string sourceFolderName, OnDownloadedFolderExists onDownloadedFolderExists)
        {
            throw new System.NotSupportedException("Public folder does not support folder download.");
        }

        protected override Task CopyFolderMatchingCore(ILocation destinationFolderLocation, string folderName, OnCopiedFileExists collisionOption)
        {
            throw new System.NotSupportedException("Public folder does not support folder copy.");
        }

        protected override Task UploadFolderCore(ILocation sourceFolderLocation, string sourceFolderPath, OnUploadedFolderExists onUploadedFolderExists)
        {
            throw new System.NotSupportedException("Public folder does not support folder upload.");
        }

        #endregion


        #region Capabilities & dispose

        /// <summary>
        /// Builds a new set on each call, so a caller that changes it affects no other caller.
        /// Folder transfer and path-based upload are not in the set.
        /// </summary>
        public override Task<ISet<FileManagerCapability>> GetCapabilities(CancellationToken cancellationToken)
        {
            return Task.FromResult<ISet<FileManagerCapability>>(new HashSet<FileManagerCapability>(new[]
            {
                FileManagerCapability.DownloadFile,
                FileManagerCapability.DownloadFilesViaStream,
                FileManagerCapability.UploadFileViaStream,
                FileManagerCapability.RenameFile,
                FileManagerCapability.DeleteFile,
                FileManagerCapability.CreateFolder,
                FileManagerCapability.DeleteFolder,
                FileManagerCapability.RenameFolder,
                FileManagerCapability.ListFilesAndFolders,
                FileManagerCapability.CanNavigateDirectoryStructure,
            }));
        }

        /// <summary>
        /// Nothing to release here; the agent lease is taken and released inside
        /// UploadFileStreamCore.
        /// </summary>
        public override void Dispose()
        {
            // No unmanaged resources owned by this adapter.
        }

        #endregion
    }
}
