/*
 * Adapts an Azure Blob Storage connector to the file-transfer handler contract. GetOrOpenSession
 * obtains a pooled session that wraps an AzureBlobStorageDriver. Every file operation then goes
 * through GetConnection, which pulls that driver back out of the handler context's session and
 * forwards the call to it. Path helpers normalise remote paths with forward-slash rules.
 * QueryCapabilities trims folder features when the storage account lacks a hierarchical namespace.
 */
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.AzureBlobStorage;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.SessionPool;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Handlers
{
    public sealed class AzureBlobStorageFileTransferHandler :
        FileTransferHandlerBase,
        ICanCheckIsRemoteFileExists, ICanListFilesAsync, ICanDownloadFileStreamAsync, ICanUploadFileStreamAsync,
        ICanDeleteFileAsync, ICanCreateFolder, ICanCopyFile, ICanDeleteListOfFiles, ICanDeleteFolder, ICanCheckIsRemoteFolderExists,
        ICanQueryCapabilities
    {
        /// <summary>
        /// Connector supplied by the caller. Its Id and AuthVersion feed the session pool lookup,
        /// and it is handed to every driver this handler creates.
        /// </summary>
        private readonly AzureBlobStorageDataConnector _connector;

        public AzureBlobStorageFileTransferHandler(AzureBlobStorageDataConnector connector, IFileSessionPool sessionPool) : base(sessionPool)
        {
            _connector = connector;
        }

        public override bool ExplicitlyCheckEntityType => true;

        public override Task<FileTransferSession> GetOrOpenSession(FileTransferCommandContextBase commandContext, CancellationToken cancellationToken)
        {
            if (!(commandContext is AzureBlobStorageTransferCommandContext sshCommandContext))
                throw new ArgumentException($"Unexpected CommandContext type {commandContext.GetType()}", nameof(commandContext));

            // The pool receives the formatted connector id, the auth version and the container
            // name, plus the local delegate below. The delegate is used when the pool has to open
            // a new session rather than reuse one.
            return SessionPool.GetOrOpenSession(_connector.Id.ToString(StringResolver.Lookup(-1523347950)), _connector.AuthVersion, sshCommandContext.ContainerName, commandContext, OpenSessionDelegate, cancellationToken);

            Task<FileTransferSession> OpenSessionDelegate(FileTransferCommandContextBase innerContext, CancellationToken c)
            {
                if (!(innerContext is AzureBlobStorageTransferCommandContext blobStorageCommandContext))
                    throw new ArgumentException($"Unexpected CommandContext type {innerContext.GetType()}", nameof(innerContext));
                // The driver is created before the try block so the catch can dispose it.
                // Otherwise a failure while wrapping it in a session would leave an undisposed
                // driver behind.
                var driver = new AzureBlobStorageDriver(_connector, SessionPool, blobStorageCommandContext.ContainerName);
                try
                {
                    // Wrap the AzureBlobStorageDriver into a FileTransferSession and return
                    var session = new AzureBlobStorageFileTransferSession(driver);
                    return Task.FromResult<FileTransferSession>(session);
                }
                catch (Exception)
                {
                    // Dispose driver if session creation fails
                    driver.Dispose();
                    // A bare throw rethrows the original exception with its stack trace after
                    // cleanup, so the pool's caller sees the real failure.
                    throw;
                }
            }
        }


        /// <summary>
        /// Every public operation below resolves its driver here, so the two checks apply to all of
        /// them.
        /// </summary>
        AzureBlobStorageDriver GetConnection(FileTransferHandlerContext context)
        {
            // Refuses to start work on a session that is marked for closing, rather than using a
            // driver that may be torn down mid-call.
            if (context.Session.IsSessionCloseRequested)
                throw new Exception("The session is requested to be closed but some action is running on it.");
            // A session without a driver of this type yields null from GetSession, which is turned
            // into an exception here.
            return context.Session.GetSession<AzureBlobStorageDriver>() ?? throw new Exception("No connection object provided.");

        }

        public override string PrepareRemoteFilePath(string input) => NixBasedPathUtil.PreparePath(input, false, false, false);

        public override string PrepareRemoteFolderPath(string input) => NixBasedPathUtil.PreparePath(input, true, false, false);

        public override string PathCombine(string folder, string fileName)
        {
            // Null, empty or whitespace-only names are rejected before trimming, so the later
            // concatenation never gets a missing name.
            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentException("Invalid Remote File.", nameof(fileName));
            // Only slashes and backslashes are trimmed, not spaces. For example "/x.csv\\" becomes
            // "x.csv", so the separator between folder and file comes solely from the folder
            // preparation.
            fileName = fileName.Trim('/', '\\');
            return NixBasedPathUtil.PreparePath(folder, true, false, true) + fileName;
        }


        /// <inheritdoc />
        public async Task<ListCloudFilesResult> ListFilesAsync(FileTransferHandlerContext context, BrowseEntityTypes entityTypes, string path, CancellationToken cancellationToken, bool listRecursively = false)
        {
            // The driver returns a single mixed list of entries. The two flag checks below split
            // it into folders and files.
            var files = await GetConnection(context).ListFilesAsync(path, cancellationToken, listRecursively);
            var result = new ListCloudFilesResult { Path = path };

            // Each collection is filled only when its flag is set. With entityTypes equal to Files
            // alone, Folders is never assigned and keeps whatever default ListCloudFilesResult
            // gives it.
            if ((entityTypes & BrowseEntityTypes.Folders) == BrowseEntityTypes.Folders)
            {
                result.Folders = files.Where(a => a.IsFolder).Select(a => a.FolderInfo).ToList();
            }

            if ((entityTypes & BrowseEntityTypes.Files) == BrowseEntityTypes.Files)
            {
                result.Files = files.Where(a => a.IsFile)
                    .Select(a => a.FileInfo)
                    .ToList();
            }

            return result;
        }

        /// <inheritdoc />
        public async Task<Tuple<string, long?>> DownloadFileAsync(FileTransferHandlerContext context, string remoteSourceFile, Stream destinationStream, CancellationToken cancellationToken)
        {
            // The tuple comes straight from the driver without being changed here.
            return await GetConnection(context).DownloadFileToStream(remoteSourceFile, destinationStream, cancellationToken);
        }
        /// <inheritdoc />
        public async Task<bool> IsRemoteFileExists(FileTransferHandlerContext handlerContext, string remoteFilePath, CancellationToken cancellationToken)
        {
            return await GetConnection(handlerContext).CheckFileExists(remoteFilePath, cancellationToken);
        }

        /// <inheritdoc />
        public async Task UploadFileAsync(FileTransferHandlerContext context, Stream sourceStream, string destinationPath, CancellationToken cancellationToken,
            bool overwriteIfExists)
        {
            // overwriteIfExists is passed through unchanged, so any conflict handling happens
            // inside the driver.
            await GetConnection(context).UploadStream(sourceStream, destinationPath, overwriteIfExists, cancellationToken);
        }
        /// <inheritdoc />
        public async Task CopyFileAsync(FileTransferHandlerContext handlerContext, string filePath, string destinationFolderPath, CancellationToken cancellationToken)
        {
            await GetConnection(handlerContext).CopyFile(filePath, destinationFolderPath, cancellationToken);
        }
        /// <inheritdoc />
        public async Task CreateFolderAsync(FileTransferHandlerContext handlerContext, string newFolderPath, CancellationToken cancellationToken)
        {
            await GetConnection(handlerContext).CreateFolder(newFolderPath, cancellationToken);
        }
        /// <inheritdoc />
        public async Task DeleteFileAsync(FileTransferHandlerContext handlerContext, string remoteFilePath, CancellationToken cancellationToken)
        {
            await GetConnection(handlerContext).DeleteBlob(remoteFilePath, cancellationToken);
        }
        /// <inheritdoc />
        public async Task DeleteFolderAsync(FileTransferHandlerContext handlerContext, string remoteFolderPath, CancellationToken cancellationToken)
        {
            // Folder deletion issues the same DeleteBlob call as file deletion, only with the
            // folder path.
            await GetConnection(handlerContext).DeleteBlob(remoteFolderPath, cancellationToken);
        }
        /// <inheritdoc />
        public async Task<bool> IsRemoteFolderExists(FileTransferHandlerContext handlerContext, string remoteFolderPath, CancellationToken cancellationToken)
        {
            return await GetConnection(handlerContext).CheckFolderExists(remoteFolderPath, cancellationToken);
        }

        public async Task<ISet<FileManagerCapability>> QueryCapabilities(ISet<FileManagerCapability> baseCapabilities, FileTransferHandlerContext handlerContext, CancellationToken cancellationToken)
        {
            var hasHns = await GetConnection(handlerContext).HasHierarchicalNamespace(cancellationToken);
            // CreateFolder is always added on top of the base set, so an account with a
            // hierarchical namespace reports it even when the caller's set lacked it.
            var c = new HashSet<FileManagerCapability>(baseCapabilities) {
                FileManagerCapability.CreateFolder,
            };

            // Without a hierarchical namespace, both folder features are dropped. For example,
            // base {CanNavigateDirectoryStructure, X} with hasHns false yields {X}, while with
            // hasHns true it yields {CanNavigateDirectoryStructure, X, CreateFolder}.
            if (!hasHns)
            {
                c.Remove(FileManagerCapability.CreateFolder);
                c.Remove(FileManagerCapability.CanNavigateDirectoryStructure);
            }
            return c;
        }
    }
}
