/*
 * Exposes browsing, download, upload, rename, create and delete operations on file-manager
 * locations of a server space, plus listing of connectors and their partitions. Connector listing
 * and partition queries build a short-lived in-memory session pool and engine per call, and both
 * are disposed when the method returns. The other operations go through the session resolver,
 * which hands a session and a location to a callback. Most callbacks first set location.Path; the
 * two delete operations pass a full path instead. Callbacks for upload, rename, create and delete
 * enqueue an event after the task builder call succeeds, while a remote download enqueues its
 * event before the transfer starts. Public-folder downloads skip the resolver entirely and go to
 * the server file retriever.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileTransfer;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.SessionPool;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Exceptions;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.FileManager.Exceptions;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.FileManager
{
    /// <summary>
    /// Implementation of file manager service
    /// </summary>
    public class FileManagerService : IFileManagerService
    {
        /// <summary>
        /// Publishes the remote file and folder events raised after operations on locations that
        /// carry a data connector.
        /// </summary>
        private readonly IEventBusPipe<FileManagerService> _eventBusPipe;
        /// <summary>
        /// Supplies the space's connector collection for connector listing.
        /// </summary>
        private readonly ISpaceSharedConnectorsService _spaceSharedConnectorsService;
        private readonly IFileManagerServiceFactory _fileManagerServiceFactory;
        /// <summary>
        /// Resolves a FileManagerSessionContext into a session and location and runs a callback
        /// with them; every per-session operation below depends on it.
        /// </summary>
        private readonly IFileManagerSessionResolver _sessionResolver;
        /// <summary>
        /// Used only for public-folder downloads, where files are served from the space's
        /// configured public folder instead of through a session.
        /// </summary>
        private readonly IServerFileRetrieverService _serverFileRetrieverService;
        /// <summary>
        /// Validates the requested file name before either download path runs.
        /// </summary>
        private readonly IFileUtils _fileUtils;

        /// <summary>
        /// Every dependency is required; a null argument fails construction with
        /// ArgumentNullException before any field is assigned.
        /// </summary>
        public FileManagerService(IEventBusPipe<FileManagerService> eventBusPipe,
            ISpaceSharedConnectorsService spaceSharedConnectorsService,
            IFileManagerServiceFactory fileManagerServiceFactory,
            IFileManagerSessionResolver sessionResolver,
            IServerFileRetrieverService serverFileRetrieverService,
            IFileUtils fileUtils)
        {
            ArgumentNullException.ThrowIfNull(eventBusPipe);
            ArgumentNullException.ThrowIfNull(spaceSharedConnectorsService);
            ArgumentNullException.ThrowIfNull(fileManagerServiceFactory);
            ArgumentNullException.ThrowIfNull(sessionResolver);
            ArgumentNullException.ThrowIfNull(fileUtils);

            _spaceSharedConnectorsService = spaceSharedConnectorsService;
            _fileManagerServiceFactory = fileManagerServiceFactory;
            _sessionResolver = sessionResolver;
            _eventBusPipe = eventBusPipe;
            // Checked here with a null-coalescing throw instead of ThrowIfNull, with the same
            // effect: a null value throws ArgumentNullException.
            _serverFileRetrieverService = serverFileRetrieverService ?? throw new ArgumentNullException(nameof(serverFileRetrieverService));
            _fileUtils = fileUtils;
        }

        /// <summary>
        /// Gets list of connectors supported by File Manager
        /// </summary>
        public async Task<FileManagerConnectorMetadata[]> GetConnectorsListAsync(IServerSpace serverSpace, CancellationToken cancellationToken)
        {
            if (serverSpace is null)
            {
                throw new ArgumentNullException(nameof(serverSpace));
            }

            // Fails fast on an already-cancelled token, before any session pool or engine is
            // created.
            cancellationToken.ThrowIfCancellationRequested();

            // The pool and engine live only for this call, so every location opened below must be
            // fully used before the method returns and disposes them.
            using var fileSessionPool = new InMemorySessionPool();
            using var engine = await _fileManagerServiceFactory.CreateEngine(serverSpace, fileSessionPool, cancellationToken);

            // GetOrThrow turns a failed collection lookup into an exception, so the caller never
            // receives a partial list.
            var connectors = _spaceSharedConnectorsService
                .GetDataConnectorsCollection(serverSpace).GetOrThrow();

            var result = new List<FileManagerConnectorMetadata>();

            // Locations are opened one connector at a time, in collection order; one failing
            // OpenLocation aborts the whole listing.
            foreach (var connector in connectors)
            {
                // Connectors the file manager cannot handle are skipped silently rather than
                // reported, so an empty array is possible.
                if (connector.IsSupportedByFileManager())
                {
                    var location = await engine.OpenLocation(connector, cancellationToken);
                    // Metadata is built while the engine is still alive, because the location was
                    // opened through it.
                    var metadata = new FileManagerConnectorMetadata(connector, location);
                    result.Add(metadata);
                }
            }

            // Sorting happens after the loop, so the output order depends only on ConnectorName
            // and not on the collection order; duplicate names keep their relative order because
            // OrderBy is a stable sort.
            return result.OrderBy(c => c.ConnectorName).ToArray();
        }

        /// <summary>
        /// Gets partitions for specified connector
        /// </summary>
        /// <param name="serverSpace">The server space</param>
        /// <param name="connectorName">The connector name</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Array of partitions</returns>
        public async Task<Partition[]> GetPartitionsAsync(IServerSpace serverSpace, string connectorName, CancellationToken cancellationToken)
        {
            if (serverSpace is null)
            {
                throw new ArgumentNullException(nameof(serverSpace));
            }

            // An empty connector name is rejected here, before the connector lookup and before
            // engine creation.
            connectorName.EnsureNonEmptyStringArgument(nameof(connectorName));
            cancellationToken.ThrowIfCancellationRequested();

            // Get connector
            var connector = _fileManagerServiceFactory.GetConnectorByNameOrThrow(serverSpace, connectorName);

            // Create engine
            using var fileSessionPool = new InMemorySessionPool();
            // The connector is resolved before this point, so a lookup failure never creates a
            // pool or an engine.
            using var engine = await _fileManagerServiceFactory.CreateEngine(serverSpace, fileSessionPool, cancellationToken);

            // Open location and get partitions
            var location = await engine.OpenLocation(connector, cancellationToken);
            // Some locations cannot be partitioned; asking for partitions on one of them is a
            // caller error, reported with the connector attached.
            if (!location.HasPartitions)
            {
                throw new PartitionsNotSupportedException(connector);
            }

            // Awaited before returning so the partitions are read while the engine and pool are
            // still undisposed.
            return await location.GetPartitions(cancellationToken);
        }

        /// <summary>
        /// Browses a folder using File Manager
        /// </summary>
        public async Task<FileManagerBrowseResult> BrowseFolder(
            FileManagerSessionContext sessionContext,
            string folderPath,
            bool includeHidden,
            CancellationToken cancellationToken)
        {
            if (sessionContext is null)
            {
                throw new ArgumentNullException(nameof(sessionContext));
            }

            // Only null is rejected; an empty folderPath is passed through to the location
            // unchanged.
            if (folderPath is null)
            {
                throw new ArgumentNullException(nameof(folderPath));
            }

            // A session is mandatory for browsing, unlike the other operations. The callback
            // overwrites location.Path with folderPath, then lists the folder and builds its
            // navigation chain. Both calls depend on that path being set first.
            return await _sessionResolver.ExecuteWithResolvedSession(
                sessionContext,
                sessionRequired: true,
                async (session, location) =>
                {
                    // Set path to browse
                    location.Path = folderPath;

                    // Set hidden files flag for public folder location
                    if (location is PublicFolderLocation pfl)
                    {
                        // includeHidden only matters for the public folder location; every other
                        // location type ignores it.
                        pfl.ShowHiddenFiles = includeHidden;
                    }

                    // List folder contents
                    var listResult = await location.List(cancellationToken);

                    // Get navigation chain
                    var chain = await location.GetNavigationChain(cancellationToken);

                    // The result pairs the listing and chain with the session's capabilities, so
                    // the caller also learns what the session permits.
                    return new FileManagerBrowseResult(
                        sessionContext.Space,
                        session.Capabilities,
                        listResult,
                        chain);
                },
                cancellationToken);
        }

        /// <summary>
        /// Downloads a file using File Manager.
        /// Single consolidated method that handles both public folder and remote location files.
        /// </summary>
        public async Task<IFileRetrieval> DownloadFile(
            InitiatorContext initiatorContext,
            FileManagerSessionContext sessionContext,
            string parentFolderPath,
            string fileName,
            CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(initiatorContext);
            ArgumentNullException.ThrowIfNull(sessionContext);
            ArgumentNullException.ThrowIfNull(parentFolderPath);
            fileName.EnsureNonEmptyStringArgument(nameof(fileName));

            // The name is checked twice: for emptiness, then by IFileUtils. Both checks run before
            // either download path is chosen.
            if (!_fileUtils.IsValidFileName(fileName))
                throw new ArgumentException("Invalid file name.", nameof(fileName));

            // Public folder location: delegate to IServerFileRetrieverService
            if (sessionContext.LocationDescriptor is FileManagerLocationDescriptor.PublicFolder)
            {
                // The public folder path needs no session. It returns the server file retriever's
                // result directly and raises no download-started event here.
                return await DownloadPublicFolderFile(
                    initiatorContext,
                    sessionContext,
                    parentFolderPath,
                    fileName,
                    cancellationToken);
            }

            // Remote location: use streaming session

            return await _sessionResolver.ExecuteWithResolvedSession(
                sessionContext,
                sessionRequired: false,
                async (session, location) =>
                {
                    // Unlike the public folder path, the remote download works relative to
                    // parentFolderPath set on the location, with fileName taken as a name inside
                    // it.
                    location.Path = parentFolderPath;

                    // Completed by the background transfer with its final result, or with its
                    // exception.
                    var resultSource = new TaskCompletionSource<FileTaskResult>();
                    // The background task writes into the producer side and the caller later reads
                    // the consumer side, so the file is streamed without being buffered first.
                    var producerConsumer = new ProducerConsumerStream();

                    // The started event is published before the transfer begins, so it is raised
                    // even when the download later fails.
                    if (location is ILocationWithDataConnector concreteLocation)
                    {
                        _eventBusPipe.EnqueueEvent(
                            new RemoteFileDownloadStartedEvent(
                                initiatorContext,
                                sessionContext.Space,
                                Morph.Server.FSLogic.Events.RemoteFileData.CreateWithFileName(concreteLocation, fileName)));
                    }

                    // Not awaited, so the transfer keeps running after this method returns while
                    // the caller reads the consumer stream.
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            // The using ensures the producer stream is disposed once
                            // DownloadFileStream finishes or throws. SetResult runs inside the
                            // block, so the result is recorded before disposal.
                            using (var stream = producerConsumer.GetProducerStream())
                            {
                                var result = await session.GetTaskBuilder().DownloadFileStream(
                                    location,
                                    fileName,
                                    stream,
                                    cancellationToken);

                                resultSource.SetResult(result);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure in the transfer surfaces through resultSource, where the
                            // awaiting code below can observe it.
                            resultSource.SetException(ex);
                        }
                    }, cancellationToken);

                    // The method returns as soon as either the first bytes reach the stream or the
                    // whole transfer ends, whichever comes first. When bytes arrive first, a
                    // synthetic Ok result stands in for the final one. Awaiting the unwrapped task
                    // rethrows the transfer's exception if it failed before any bytes were sent.
                    var firstFinishedTask = await Task.WhenAny(
                        producerConsumer.SomeBytesSent.ContinueWith(
                            t => new FileTaskResult("download started", FileTaskState.Ok),
                            cancellationToken),
                        resultSource.Task).Unwrap();

                    // A result flagged as cancelled becomes an OperationCanceledException instead
                    // of being returned.
                    if (firstFinishedTask.IsCancelled)
                    {
                        throw new OperationCanceledException();
                    }

                    // This branch can only be hit when the real transfer result wins the race,
                    // because the synthetic result is always Ok.
                    if (firstFinishedTask.State == FileTaskState.Failed ||
                        firstFinishedTask.State == FileTaskState.Cancelled)
                    {
                        throw new FileTransferFailedException(
                            firstFinishedTask.Message ?? "Remote file download failed");
                    }

                    // The name falls back to the requested fileName when the winning result lists
                    // none. For example, a result whose FileNames is null produces fileName
                    // unchanged.
                    var actualFileName = firstFinishedTask.FileNames?.FirstOrDefault() ?? fileName;
                    // The size comes from whichever result won the race. It only reflects the
                    // finished transfer when the download completed before SomeBytesSent did.
                    var fileSizeBytes = firstFinishedTask.BytesTransferred;

                    // The consumer stream is obtained only when the retrieval's result is
                    // requested, not when the retrieval object is created.
                    return new RemoteStaticFileRetrieval(actualFileName, fileSizeBytes)
                        .OnBeforeConsume(fileRetrieval =>
                        {
                        })
                        .OnGetResult(() => producerConsumer.GetConsumerStream());
                },
                cancellationToken);
        }

        /// <summary>
        /// Handles download for public folder location.
        /// Delegates to <see cref="IServerFileRetrieverService"/> with the space's public folder as root.
        /// </summary>
        private async Task<IFileRetrieval> DownloadPublicFolderFile(
            InitiatorContext initiatorContext,
            FileManagerSessionContext sessionContext,
            string parentFolderPath,
            string fileName,
            CancellationToken cancellationToken)
        {
            // The space's public folder setting is the root. The file path is built relative to it
            // with forward slashes. For example, parentFolderPath "docs/" and fileName "a.csv"
            // give "docs/a.csv", and an empty parentFolderPath gives just "a.csv". TrimEnd removes
            // every trailing slash, so "docs//" also gives "docs/a.csv".
            var publicFolderPath = sessionContext.Space.SpaceSettings.PublicFolder;

            // A missing or whitespace-only setting means the space has no public folder to serve
            // from. This is treated as a configuration error rather than a bad argument.
            if (string.IsNullOrWhiteSpace(publicFolderPath))
            {
                throw new InvalidOperationException("Public folder is not configured for this space.");
            }

            // Construct path relative to public folder (forward slashes, as expected by GetServerFile)
            var relativePath = string.IsNullOrEmpty(parentFolderPath)
                ? fileName
                : parentFolderPath.TrimEnd('/') + "/" + fileName;

            // Delegate to server file retriever
            return await _serverFileRetrieverService.GetServerFile(
                initiatorContext,
                sessionContext.Space,
                publicFolderPath,
                relativePath,
                fileNameOverride: null,
                secret: null,
                cancellationToken);
        }

        /// <summary>
        /// Uploads a file to remote storage using File Manager
        /// </summary>
        public async Task UploadFile(
            InitiatorContext initiatorContext,
            FileManagerSessionContext sessionContext,
            string destinationFolderPath,
            Stream sourceStream,
            string sourceFileName,
            OnUploadedFileExists onUploadedFileExists,
            CancellationToken cancellationToken)
        {
            // All reference arguments are checked for null before any session is resolved, so
            // validation failures never touch remote storage.
            if (initiatorContext is null)
            {
                throw new ArgumentNullException(nameof(initiatorContext));
            }

            if (sessionContext is null)
            {
                throw new ArgumentNullException(nameof(sessionContext));
            }

            if (destinationFolderPath is null)
            {
                throw new ArgumentNullException(nameof(destinationFolderPath));
            }

            if (sourceStream is null)
            {
                throw new ArgumentNullException(nameof(sourceStream));
            }

            sourceFileName.EnsureNonEmptyStringArgument(nameof(sourceFileName));
            // Upload is the only mutating operation that checks the token before resolving a
            // session.
            cancellationToken.ThrowIfCancellationRequested();

            // Within the callback, the destination folder is set as location.Path, and the stream
            // and onUploadedFileExists go to the task builder unchanged. The stream is not
            // disposed here, so the caller keeps ownership of it.
            await _sessionResolver.ExecuteWithResolvedSession(
                sessionContext,
                sessionRequired: false,
                async (session, location) =>
                {
                    // Set parent folder
                    location.Path = destinationFolderPath;

                    // Upload file
                    await session.GetTaskBuilder().UploadFileStream(
                        location,
                        sourceStream,
                        sourceFileName,
                        onUploadedFileExists,
                        cancellationToken);

                    // Publish event
                    if (location is ILocationWithDataConnector concreteLocation)
                    {
                        // Runs only after UploadFileStream completed without throwing, so a failed
                        // upload publishes no event.
                        _eventBusPipe.EnqueueEvent(
                            new RemoteFileUploadFinishedEvent(
                                initiatorContext,
                                sessionContext.Space,
                                Morph.Server.FSLogic.Events.RemoteFileData.CreateWithFileName(concreteLocation, sourceFileName)));
                    }
                },
                cancellationToken);
        }

        /// <summary>
        /// Renames a file using File Manager
        /// </summary>
        public async Task RenameFile(
            InitiatorContext initiatorContext,
            FileManagerSessionContext sessionContext,
            string parentFolderPath,
            string oldFileName,
            string newFileName,
            CancellationToken cancellationToken)
        {
            if (initiatorContext is null)
            {
                throw new ArgumentNullException(nameof(initiatorContext));
            }

            if (sessionContext is null)
            {
                throw new ArgumentNullException(nameof(sessionContext));
            }

            if (parentFolderPath is null)
            {
                throw new ArgumentNullException(nameof(parentFolderPath));
            }

            oldFileName.EnsureNonEmptyStringArgument(nameof(oldFileName));
            // Both names must be non-empty. Whether old and new names may be equal is left to the
            // task builder.
            newFileName.EnsureNonEmptyStringArgument(nameof(newFileName));

            // Inside the callback, the location is pointed at parentFolderPath and both names are
            // interpreted relative to that folder.
            await _sessionResolver.ExecuteWithResolvedSession(
                sessionContext,
                sessionRequired: false,
                async (session, location) =>
                {
                    // Set parent folder
                    location.Path = parentFolderPath;

                    // Rename file using fluent API
                    await session.GetTaskBuilder().RenameFile(
                        location,
                        oldFileName,
                        newFileName,
                        cancellationToken);

                    // Publish event
                    if (location is ILocationWithDataConnector concreteLocation)
                    {
                        // The event records the old file name, not the new one.
                        _eventBusPipe.EnqueueEvent(
                            new RemoteFileRenamedEvent(
                                initiatorContext,
                                sessionContext.Space,
                                Morph.Server.FSLogic.Events.RemoteFileData.CreateWithFileName(concreteLocation, oldFileName)));
                    }
                },
                cancellationToken);
        }

        /// <summary>
        /// Deletes a file using File Manager
        /// </summary>
        public async Task DeleteFile(
            InitiatorContext initiatorContext,
            FileManagerSessionContext sessionContext,
            string fullFilePath,
            CancellationToken cancellationToken)
        {
            if (initiatorContext is null)
            {
                throw new ArgumentNullException(nameof(initiatorContext));
            }

            if (sessionContext is null)
            {
                throw new ArgumentNullException(nameof(sessionContext));
            }

            // Deletion takes a full path rather than a parent folder plus a name, so location.Path
            // is left as the resolver supplied it.
            fullFilePath.EnsureNonEmptyStringArgument(nameof(fullFilePath));

            // The single path is wrapped in a one-element array for the batch DeleteFiles call.
            // OnDeletedFileNotFound.Ignore asks for a missing file to be treated as no error.
            await _sessionResolver.ExecuteWithResolvedSession(
                sessionContext,
                sessionRequired: false,
                async (session, location) =>
                {
                    // Delete file using fluent API
                    await session.GetTaskBuilder().DeleteFiles(
                        location,
                        new[] { fullFilePath },
                        OnDeletedFileNotFound.Ignore,
                        cancellationToken);

                    // Publish event
                    if (location is ILocationWithDataConnector concreteLocation)
                    {
                        // Built from the full path, unlike the rename and upload events, which are
                        // built from a bare name.
                        _eventBusPipe.EnqueueEvent(
                            new RemoteFileDeletedEvent(
                                initiatorContext,
                                sessionContext.Space,
                                Morph.Server.FSLogic.Events.RemoteFileData.CreateWithFilePath(concreteLocation, fullFilePath)));
                    }
                },
                cancellationToken);
        }

        /// <summary>
        /// Creates a folder using File Manager
        /// </summary>
        public async Task CreateFolder(
            InitiatorContext initiatorContext,
            FileManagerSessionContext sessionContext,
            string parentFolderPath,
            string newFolderName,
            CancellationToken cancellationToken)
        {
            if (initiatorContext is null)
            {
                throw new ArgumentNullException(nameof(initiatorContext));
            }

            if (sessionContext is null)
            {
                throw new ArgumentNullException(nameof(sessionContext));
            }

            if (parentFolderPath is null)
            {
                throw new ArgumentNullException(nameof(parentFolderPath));
            }

            newFolderName.EnsureNonEmptyStringArgument(nameof(newFolderName));

            // The new folder is created inside parentFolderPath, which is set on the location
            // before the task builder is called.
            await _sessionResolver.ExecuteWithResolvedSession(
                sessionContext,
                sessionRequired: false,
                async (session, location) =>
                {
                    // Set parent folder
                    location.Path = parentFolderPath;

                    // Create folder using fluent API
                    await session.GetTaskBuilder().CreateFolder(
                        location,
                        newFolderName,
                        cancellationToken);

                    // Publish event
                    if (location is ILocationWithDataConnector concreteLocation)
                    {
                        // The event carries the new folder's name, since no old name exists.
                        _eventBusPipe.EnqueueEvent(
                            new RemoteFolderCreatedEvent(
                                initiatorContext,
                                sessionContext.Space,
                                Morph.Server.FSLogic.Events.RemoteFolderData.CreateWithFolderName(concreteLocation, newFolderName)));
                    }
                },
                cancellationToken);
        }

        /// <summary>
        /// Renames a folder using File Manager
        /// </summary>
        public async Task RenameFolder(
            InitiatorContext initiatorContext,
            FileManagerSessionContext sessionContext,
            string parentFolderPath,
            string oldFolderName,
            string newFolderName,
            CancellationToken cancellationToken)
        {
            if (initiatorContext is null)
            {
                throw new ArgumentNullException(nameof(initiatorContext));
            }

            if (sessionContext is null)
            {
                throw new ArgumentNullException(nameof(sessionContext));
            }

            if (parentFolderPath is null)
            {
                throw new ArgumentNullException(nameof(parentFolderPath));
            }

            oldFolderName.EnsureNonEmptyStringArgument(nameof(oldFolderName));
            newFolderName.EnsureNonEmptyStringArgument(nameof(newFolderName));

            // Mirrors RenameFile, with folder names interpreted relative to parentFolderPath.
            await _sessionResolver.ExecuteWithResolvedSession(
                sessionContext,
                sessionRequired: false,
                async (session, location) =>
                {
                    // Set parent folder
                    location.Path = parentFolderPath;

                    // Rename folder using fluent API
                    await session.GetTaskBuilder().RenameFolder(
                        location,
                        oldFolderName,
                        newFolderName,
                        cancellationToken);

                    // Publish event
                    if (location is ILocationWithDataConnector concreteLocation)
                    {
                        // As with file renames, the event records the old folder name.
                        _eventBusPipe.EnqueueEvent(
                            new RemoteFolderRenamedEvent(
                                initiatorContext,
                                sessionContext.Space,
                                Morph.Server.FSLogic.Events.RemoteFolderData.CreateWithFolderName(concreteLocation, oldFolderName)));
                    }
                },
                cancellationToken);
        }

        /// <summary>
        /// Deletes a folder using File Manager
        /// </summary>
        public async Task DeleteFolder(
            InitiatorContext initiatorContext,
            FileManagerSessionContext sessionContext,
            string fullFolderPath,
            CancellationToken cancellationToken)
        {
            if (initiatorContext is null)
            {
                throw new ArgumentNullException(nameof(initiatorContext));
            }

            if (sessionContext is null)
            {
                throw new ArgumentNullException(nameof(sessionContext));
            }

            // Only emptiness is checked; the path's format is left to the location and the task
            // builder.
            fullFolderPath.EnsureNonEmptyStringArgument(nameof(fullFolderPath));

            // As with DeleteFile, location.Path is left as the resolver set it, because
            // fullFolderPath locates the folder on its own.
            await _sessionResolver.ExecuteWithResolvedSession(
                sessionContext,
                sessionRequired: false,
                async (session, location) =>
                {
                    // Delete folder using fluent API
                    await session.GetTaskBuilder().DeleteFolder(
                        location,
                        fullFolderPath,
                        cancellationToken);

                    // Publish event
                    if (location is ILocationWithDataConnector concreteLocation)
                    {
                        // Published only after DeleteFolder returns without throwing, and built
                        // from the full folder path.
                        _eventBusPipe.EnqueueEvent(
                            new RemoteFolderDeletedEvent(
                                initiatorContext,
                                sessionContext.Space,
                                Morph.Server.FSLogic.Events.RemoteFolderData.CreateWithFolderPath(concreteLocation, fullFolderPath)));
                    }
                },
                cancellationToken);
        }
    }
}
