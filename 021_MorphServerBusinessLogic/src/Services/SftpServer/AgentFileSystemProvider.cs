/*
 * Presents a space's files, which live on a computing agent, as a read-write virtual file system
 * for the SFTP server. Most operations follow the same path: look up the space by name, authorize
 * the current session for the operation, resolve the agent serving the space, and map the virtual
 * path under the root folder to a physical path on that agent. Agent calls are asynchronous but
 * the overrides are synchronous, so each call is run to completion through RunSync. Folder
 * creation, deletes, renames and transfers enqueue events carrying the initiator context, space
 * and physical path. Writes are piped through a producer/consumer stream to a background task that
 * holds an agent lease for the whole upload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.ComputingAgents.LeaseManager;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Rebex.Net.Servers;
using Rebex.IO.FileSystem;

namespace Morph.Server.BusinessLogic.Services.SftpServer
{
    public class AgentFileSystemProvider : ReadWriteFileSystemProvider
    {
        /// <summary>
        /// Only the name is stored, and GetCurrentSpace looks the space up again on every operation
        /// rather than keeping an instance.
        /// </summary>
        private readonly string _spaceName;
        private readonly ISpacesService _spacesService;
        /// <summary>
        /// Folder on the agent that the virtual root maps to; every virtual path is resolved
        /// against it through MapPathAsync or the file retriever.
        /// </summary>
        private readonly string _rootFolder;
        private readonly IEventBusPipe<AgentFileSystemProvider> _eventBusPipe;
        private readonly ISftpServerAuthorizationService _authService;
        private readonly IServerFileRetrieverService _serverFileRetrieverService;
        private readonly IComputingAgentResolvingService _computingAgentResolvingService;

        /// <summary>
        /// Initializes provider
        /// </summary>
        /// <param name="spaceName">Space name</param>
        /// <param name="rootFolder">The root folder in the agent's Files folder. This folder will be mapped to the root of the virtual ("sftp") filesystem</param>
        /// <param name="eventBusPipe">Server events</param>
        /// <param name="sftpServerAuthorizationService">Sftp server authorization service</param>
        /// <param name="serverFileRetrieverService">Server file retriever service</param>
        /// <param name="computingAgentResolvingService">Computing agent resolving service</param>
        /// <param name="spacesService">Spaces service to retrieve an up-to-date instance of the serverspace</param>
        public AgentFileSystemProvider(string spaceName, string rootFolder, IEventBusPipe<AgentFileSystemProvider> eventBusPipe, ISftpServerAuthorizationService sftpServerAuthorizationService, IServerFileRetrieverService serverFileRetrieverService, IComputingAgentResolvingService computingAgentResolvingService, ISpacesService spacesService)
        {
            // Only spaceName and rootFolder are null-checked; the services are stored as given and
            // first used when an operation runs.
            _spaceName = spaceName ?? throw new ArgumentNullException(nameof(spaceName));
            _spacesService = spacesService;
            _rootFolder = rootFolder ?? throw new ArgumentNullException(nameof(rootFolder));
            _eventBusPipe = eventBusPipe;
            _authService = sftpServerAuthorizationService;
            _serverFileRetrieverService = serverFileRetrieverService;
            _computingAgentResolvingService = computingAgentResolvingService;
        }

        /// <summary>
        /// Called at the start of each operation except GetChild, GetTimeInfo and SetTimeInfo, and
        /// for directories in GetLength, so no space instance outlives a single call.
        /// </summary>
        private IServerSpace GetCurrentSpace() => _spacesService.GetSpace(_spaceName);

        /// <summary>
        /// Creates the directory repesented by the <paramref name="child"/> node under the specified <paramref name="parent"/>.
        /// </summary>
        /// <param name="parent">A <see cref="DirectoryNode"/> representing the target location of the directory.</param>
        /// <param name="child">An empty <see cref="DirectoryNode"/> specifying the directory to be created.</param>
        protected override DirectoryNode CreateDirectory(DirectoryNode parent, DirectoryNode child)
        {
            var space = GetCurrentSpace();
            // The initiator context is built once so that the same value is used for authorization
            // and for the event raised after creation.
            var initiatorContext = _authService.GetInitiatorContext(ServerSession.Current);
            if (!_authService.Authorize(initiatorContext, space, SftpServerOperations.CreateDirectory).IsSuccess)
            {
                throw new Exception("Creating directory from this space is forbidden");
            }

            // The agent is resolved per call rather than cached, so each operation works against
            // whatever agent currently serves the space.
            var agent = _computingAgentResolvingService.ResolveAgent(space);

            var newPhysicalPath = RunSync(() => agent.FileSystem.MapPathAsync(_rootFolder, child.Path.ToString()));
            // The new name is checked against both folders and files, so a folder cannot be
            // created over an existing file of the same name; a null mapped path counts as absent.
            if (!CheckNodeNotExists(agent, newPhysicalPath))
            {
                throw new IOException("Destination file or folder '" + child.Name + "' already exists.");
            }

            RunSync(() => agent.FileSystem.DirectoryCreateDirectoryAsync(newPhysicalPath));
            // Raised only after the agent call returned, so a failed creation produces no event.
            _eventBusPipe.EnqueueEvent(new SftpFolderCreatedEvent(initiatorContext, space, newPhysicalPath));

            return child;
        }

        /// <summary>
        /// Creates an empty file represented by the <paramref name="child"/> node under the specified <paramref name="parent"/>.
        /// </summary>
        /// <param name="parent">A <see cref="DirectoryNode"/> representing the target location of the file.</param>
        /// <param name="child">An empty <see cref="FileNode"/> specifying the file to be created.</param>
        protected override FileNode CreateFile(DirectoryNode parent, FileNode child)
        {
            var space = GetCurrentSpace();
            // Authorizes with the session object directly, unlike CreateDirectory, which passes an
            // initiator context.
            if (!_authService.Authorize(ServerSession.Current, space, SftpServerOperations.CreateFile).IsSuccess)
            {
                throw new Exception("Creating files in this space is forbidden");
            }

            var agent = _computingAgentResolvingService.ResolveAgent(space);

            var newPhysicalPath = RunSync(() => agent.FileSystem.MapPathAsync(_rootFolder, child.Path.ToString()));
            if (!CheckNodeNotExists(agent, newPhysicalPath))
            {
                throw new IOException("Destination file or folder '" + child.Name + "' already exists.");
            }

            // Only a zero-length file is created here; data reaches the agent later through
            // GetContent in write mode.
            RunSync(() => agent.FileSystem.FileCreateEmptyAsync(newPhysicalPath));
            
            return child;
        }

        /// <summary>
        /// Deletes the target file or directory.
        /// </summary>
        /// <param name="node">An <see cref="NodeBase"/> specifying the file or directory to be deleted.</param>
        protected override NodeBase Delete(NodeBase node)
        {
            var space = GetCurrentSpace();
            var initiatorContext = _authService.GetInitiatorContext(ServerSession.Current);
            // Listing permission is required first, and the delete permission for the node's type
            // is checked after it; both must pass before anything is removed.
            if (!_authService.Authorize(initiatorContext, space, SftpServerOperations.ListDirectories).IsSuccess)
            {
                throw new Exception("Listing files in this space is forbidden");
            }

            var agent = _computingAgentResolvingService.ResolveAgent(space);

            // Mapped before branching because both the folder and file branches delete by the same
            // physical path.
            string physicalPath = RunSync(() => agent.FileSystem.MapPathAsync(_rootFolder, node.Path.ToString()));
            if (node.NodeType == NodeType.Directory)
            {
                if (!_authService.Authorize(ServerSession.Current, space, SftpServerOperations.DeleteDirectory).IsSuccess)
                {
                    throw new Exception("Deleting folders in this space is forbidden");
                }

                // Existence is checked so a missing target is reported with the virtual path, not
                // the agent's physical path.
                if (!RunSync(() => agent.FileSystem.DirectoryExistsAsync(physicalPath)))
                {
                    throw new DirectoryNotFoundException($"Target folder '{node.Path}' not found.");
                }

                RunSync(() => agent.FileSystem.DirectoryDeleteAsync(physicalPath));

                _eventBusPipe.EnqueueEvent(new SftpFolderDeletedEvent(initiatorContext, space, physicalPath));
            }
            else if (node.NodeType == NodeType.File)
            {
                if (!_authService.Authorize(ServerSession.Current, space, SftpServerOperations.DeleteFile).IsSuccess)
                {
                    throw new Exception("Deleting files in this space is forbidden");
                }

                if (!RunSync(() => agent.FileSystem.FileExistsAsync(physicalPath)))
                {
                    throw new FileNotFoundException($"Target file '{node.Path}' not found.");
                }

                RunSync(() => agent.FileSystem.FileDeleteAsync(physicalPath));

                _eventBusPipe.EnqueueEvent(new SftpFileDeletedEvent(initiatorContext, space, physicalPath));
            }
            else
            {
                // Only Directory and File nodes can be deleted; any other type ends with
                // SystemFailureException.
                throw new SystemFailureException("Unexpected NodeType: " + node.NodeType);
            }

            return node;
        }

        /// <summary>
        /// Determines whether the specified file or directory exists.
        /// </summary>
        /// <param name="path">A <see cref="NodePath"/> containing the path of a file or directory to check.</param>
        /// <param name="nodeType">A <see cref="NodeType"/> specifying the node type to check.</param>
        protected override bool Exists(NodePath path, NodeType nodeType)
        {
            var space = GetCurrentSpace();
            if (!_authService.Authorize(ServerSession.Current, space, SftpServerOperations.ListDirectories).IsSuccess)
            {
                throw new Exception("Listing files in this space is forbidden");
            }

            var agent = _computingAgentResolvingService.ResolveAgent(space);

            var physicalPath = RunSync(() => agent.FileSystem.MapPathAsync(_rootFolder, path.ToString()));

            // The check is type-specific, so asking whether a file's path exists as a Directory
            // returns false; a null mapped path also returns false.
            return CheckNodeExists(agent, physicalPath, nodeType);
        }

        /// <summary>
        /// Gets a child node of the given directory identified by its name.
        /// </summary>
        /// <param name="name">The name of the child node.</param>
        /// <param name="parent">A <see cref="DirectoryNode"/> representing the parent directory.</param>
        protected override NodeBase GetChild(string name, DirectoryNode parent)
        {
            // Matches names with ordinal, case-sensitive string equality; returns null when no
            // child matches and throws if more than one child has the name.
            return parent.SingleOrDefault(f => f.Name == name);
        }
        
        /// <summary>
        /// Gets children nodes of the specified directory.
        /// </summary>
        /// <param name="parent">A <see cref="DirectoryNode"/> representing the parent directory.</param>
        /// <param name="nodeType">A <see cref="NodeType"/> specifying the type of child nodes to return.</param>
        protected override IEnumerable<NodeBase> GetChildren(DirectoryNode parent, NodeType nodeType)
        {
            var space = GetCurrentSpace();
            
            if (!_authService.Authorize(ServerSession.Current, space, SftpServerOperations.ListDirectories).IsSuccess)
            {
                throw new Exception("Listing files in this space is forbidden");
            }

            var agent = _computingAgentResolvingService.ResolveAgent(space);

            var physicalPath = RunSync(() => agent.FileSystem.MapPathAsync(_rootFolder, parent.Path.ToString()));
            // A path that maps to null and a folder missing on the agent are both reported as
            // DirectoryNotFoundException carrying the virtual path.
            if (physicalPath == null || !RunSync(() => agent.FileSystem.DirectoryExistsAsync(physicalPath)))
            {
                throw new DirectoryNotFoundException(parent.Path.ToString());
            }

            DirectoryBrowseResult directoryContent = RunSync(() => agent.FileSystem.BrowseDirectoryAsync(physicalPath, false));
            // The Select calls are lazy, so ConvertDirectory and ConvertFile run only as the
            // caller enumerates; folders come before files in the result.
            IEnumerable<NodeBase> folders = directoryContent.Folders.Select(f => ConvertDirectory(f, parent));
            IEnumerable<NodeBase> files = directoryContent.Files.Select(f => ConvertFile(f, parent));
            
            return folders.Concat(files);
        }

        /// <summary>
        /// Gets a node's content.
        /// </summary>
        /// <param name="node">A <see cref="NodeBase"/> specifying the file or directory to access.</param>
        /// <param name="contentParameters">A NodeContentParameters specifying the access parameters.</param>
        protected override NodeContent GetContent(NodeBase node, NodeContentParameters contentParameters)
        {
            var serverSpace = GetCurrentSpace();
            var initiatorContext = _authService.GetInitiatorContext(ServerSession.Current);
            
            // Read access returns a read-only stream; write access returns a stream feeding a
            // background upload.
            if (contentParameters.AccessType == NodeContentAccess.Read)
            {
                if (!_authService.Authorize(initiatorContext, serverSpace, SftpServerOperations.RetrieveFile).IsSuccess)
                {
                    throw new Exception("Retrieve files in this space is forbidden");
                }

                // The read stream comes from the file retriever, which receives the root folder
                // and virtual path, rather than from MapPathAsync.
                Stream retrieveFileStream = RunSync(() => GetContentStreamAsync(initiatorContext, serverSpace, node.Path.ToString(), CancellationToken.None));

                // The event's file name is built locally: the prepared virtual path has forward
                // slashes turned into backslashes and is joined under the root folder with
                // Path.Combine.
                var preparedPathForDownload = node.Path.ToString().PreparePath(unixSeparatorNoLatest: false).Replace('/', '\\');
                var filename = Path.Combine(_rootFolder, preparedPathForDownload);

                // Raised once the stream is open, before the client has read anything, so it marks
                // only the start of the download.
                _eventBusPipe.EnqueueEvent(new SftpFileDownloadStartedEvent(initiatorContext, serverSpace, filename));

                return NodeContent.CreateReadOnlyContent(retrieveFileStream);
            }
            
            if (contentParameters.AccessType == NodeContentAccess.Write)
            {
                if (!_authService.Authorize(initiatorContext, serverSpace, SftpServerOperations.UploadFile).IsSuccess)
                {
                    throw new Exception("Upload files in this space is forbidden");
                }

                // An agent is resolved here only to map the path; the upload itself goes through
                // the agent obtained from the lease in the background task.
                var newPhysicalPath = RunSync(() => _computingAgentResolvingService.ResolveAgent(serverSpace).FileSystem.MapPathAsync(_rootFolder, node.Path.ToString()));

                // The SFTP server writes client data into the producer side while the background
                // task reads the consumer side and pushes it to the agent.
                var producerConsumer = new ProducerConsumerStream();

                // The task is not awaited, so the write stream is returned at once and the
                // client's data flows while the upload is in progress.
                Task.Run(async () =>
                {
                    // Disposed when the task ends, whether the upload succeeded or failed.
                    using var consumerStream = producerConsumer.GetConsumerStream();

                    try
                    {
                        // The lease is held for the whole push and released by the using
                        // declaration when the task body exits.
                        using var lease = _computingAgentResolvingService.AcquireAgentLease(serverSpace);

                        _eventBusPipe.EnqueueEvent(new SftpFileUploadStartedEvent(initiatorContext, serverSpace, newPhysicalPath));
                    
                        await lease.Resource.FileSystem.PushFileCreateStream(newPhysicalPath, consumerStream, CancellationToken.None);

                        // Raised only after PushFileCreateStream completes, so a failed push
                        // yields a started event without a finished one.
                        _eventBusPipe.EnqueueEvent(new SftpFileUploadFinishedEvent(initiatorContext, serverSpace, newPhysicalPath));
                    }
                    catch (Exception ex)
                    {
                        // Failures, including lease acquisition, are rethrown wrapped in
                        // FileSystemException inside the background task rather than from
                        // GetContent.
                        throw new FileSystemException("There was an error while uploading a file", ex);
                    }
                });

                return NodeContent.CreateImmediateWriteContent(producerConsumer.GetProducerStream());
            }

            // Any access type other than Read or Write is rejected.
            throw new NotSupportedException($"AccessType {contentParameters.AccessType} is not supported");
        }

        /// <summary>
        /// Gets the length of the source file.
        /// </summary>
        /// <param name="node">A <see cref="NodeBase"/> specifying the file or directory to operate on.</param>
        protected override long GetLength(NodeBase node)
        {
            // Directories report -1 without contacting the agent or checking authorization.
            if (node.IsDirectory)
            {
                return -1;
            }

            var space = GetCurrentSpace();
            if (!_authService.Authorize(ServerSession.Current, space, SftpServerOperations.ListDirectories).IsSuccess)
            {
                throw new Exception("Listing files in this space is forbidden");
            }

            var agent = _computingAgentResolvingService.ResolveAgent(space);
            
            var physicalPath = RunSync(() => agent.FileSystem.MapPathAsync(_rootFolder, node.Path.ToString()));
            var fileInfo = RunSync(() => agent.FileSystem.GetFileInfoAsync(physicalPath));

            // A file whose info carries no length also reports -1, the same value used for
            // directories.
            return fileInfo.Length ?? -1;
        }

        /// <summary>
        /// Gets the time information of the source file or directory.
        /// </summary>
        /// <param name="node">A <see cref="NodeBase"/> specifying the file or directory to operate on.</param>
        protected override NodeTimeInfo GetTimeInfo(NodeBase node)
        {
            // Returns the times captured when the node was built by ConvertDirectory or
            // ConvertFile; the agent is not asked again, and creation time is null for such nodes.
            return node.TimeInfo;
        }

        /// <summary>
        /// Renames the target file or directory.
        /// </summary>
        /// <param name="node">The <see cref="NodeBase"/> specifying the file or directory to rename.</param>
        /// <param name="newName">The new name. This parameter specifies only new name of <i>node</i>, not its full path.</param>
        protected override NodeBase Rename(NodeBase node, string newName)
        {
            var space = GetCurrentSpace();
            var initiatorContext = _authService.GetInitiatorContext(ServerSession.Current);
            // Listing permission is checked before the rename permission for the node's type, as
            // in Delete.
            if (!_authService.Authorize(initiatorContext, space, SftpServerOperations.ListDirectories).IsSuccess)
            {
                throw new Exception("Listing files in this space is forbidden");
            }

            var agent = _computingAgentResolvingService.ResolveAgent(space);

            // The trailing slash lets the name be appended directly: parent "/in" and name "a.csv"
            // give "/in/a.csv", while root "/" stays "/" and gives "/a.csv".
            var parentFolderPath = node.Parent.Path.ToString().AppendIfNotEndsWith("/");
            // The source path is rebuilt from the parent path and current name, the same way the
            // destination is built from the new name.
            var sourcePhysicalPath = RunSync(() => agent.FileSystem.MapPathAsync(_rootFolder, parentFolderPath + node.Name));
            var newPhysicalPath = RunSync(() => agent.FileSystem.MapPathAsync(_rootFolder, parentFolderPath + newName));
            
            if (node.NodeType == NodeType.Directory)
            {
                if (!_authService.Authorize(initiatorContext, space, SftpServerOperations.RenameDirectory).IsSuccess)
                {
                    throw new Exception("Renaming folders in this space is forbidden");
                }

                if (!RunSync(() => agent.FileSystem.DirectoryExistsAsync(sourcePhysicalPath)))
                {
                    throw new DirectoryNotFoundException($"Source folder '{node.Path}' not found.");
                }

                // The destination is checked against folders and files alike, so a rename never
                // replaces an existing entry of either kind.
                if (!CheckNodeNotExists(agent, newPhysicalPath))
                {
                    throw new IOException("Destination file or folder '" + newName + "' already exists.");
                }
            
                RunSync(() => agent.FileSystem.DirectoryMoveAsync(sourcePhysicalPath, newPhysicalPath));

                // The event carries the source physical path, not the destination.
                _eventBusPipe.EnqueueEvent(new SftpFolderRenamedEvent(initiatorContext, space, sourcePhysicalPath));

                // A new node is returned with the new name, keeping the parent, times and
                // attributes of the old one.
                return new DirectoryNode(newName, node.Parent, node.TimeInfo, node.Attributes);
            }

            if (node.NodeType == NodeType.File)
            {
                if (!_authService.Authorize(initiatorContext, space, SftpServerOperations.RenameFile).IsSuccess)
                {
                    throw new Exception("Renaming files in this space is forbidden");
                }

                if (!RunSync(() => agent.FileSystem.FileExistsAsync(sourcePhysicalPath)))
                {
                    throw new FileNotFoundException($"Source file '{node.Path}' not found.");
                }

                if (!CheckNodeNotExists(agent, newPhysicalPath))
                {
                    throw new IOException("Destination file or folder '" + newName + "' already exists.");
                }

                RunSync(() => agent.FileSystem.FileMoveAsync(sourcePhysicalPath, newPhysicalPath));

                _eventBusPipe.EnqueueEvent(new SftpFileRenamedEvent(initiatorContext, space, sourcePhysicalPath));

                // Same as the folder branch: a fresh FileNode under the same parent with the
                // original times and attributes.
                return new FileNode(newName, node.Parent, node.TimeInfo, node.Attributes);
            }

            // Reached for any node type other than Directory or File.
            throw new SystemFailureException("Unexpected NodeType: " + node.NodeType);
        }

        /// <summary>
        /// Saves the target file.
        /// </summary>
        /// <param name="node">The <see cref="NodeBase"/> representing the file to save.</param>
        /// <param name="content"> An open, un-disposed <see cref="NodeContent"/>.</param>
        protected override NodeBase SaveContent(NodeBase node, NodeContent content)
        {
            var space = GetCurrentSpace();
            // Requires upload permission and an existing target file; no data is written to the
            // agent in this method.
            if (!_authService.Authorize(ServerSession.Current, space, SftpServerOperations.UploadFile).IsSuccess)
            {
                throw new Exception("Upload files in this space is forbidden");
            }

            var agent = _computingAgentResolvingService.ResolveAgent(space);

            string newPhysicalPath = RunSync(() => agent.FileSystem.MapPathAsync(_rootFolder, node.Path.ToString()));
            // The file must already exist on the agent, for example created earlier by CreateFile;
            // otherwise FileNotFoundException is thrown before the content stream is read.
            if (!RunSync(() => agent.FileSystem.FileExistsAsync(newPhysicalPath)))
            {
                throw new FileNotFoundException($"Target file {node.Path} doesn't exists");
            }

            // hack to let the operation to succeed
            content.GetStream().CopyTo(Stream.Null);

            // The node is returned unchanged after the content stream has been drained.
            return node;
        }

        /// <summary>
        /// Sets the time information of the target file or directory.
        /// </summary>
        /// <param name="node">A <see cref="NodeBase"/> representing the file or directory.</param>
        /// <param name="newTimeInfo">A <see cref="NodeTimeInfo"/> specifying the new time information.</param>
        protected override NodeBase SetTimeInfo(NodeBase node, NodeTimeInfo newTimeInfo)
        {
            // Requested time changes are ignored: nothing is sent to the agent and the node is
            // returned as given.
            return node;
        }

        /// <summary>
        /// Task.Run executes the async work on the thread pool, so its continuations do not need
        /// the calling thread's synchronization context while that thread blocks;
        /// GetAwaiter().GetResult() rethrows the original exception instead of an
        /// AggregateException.
        /// </summary>
        private static T RunSync<T>(Func<Task<T>> work)
        {
            return Task.Run(work).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Same blocking pattern as the generic overload, for work that returns no value.
        /// </summary>
        private static void RunSync(Func<Task> work)
        {
            Task.Run(work).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The caller's token is applied only when fetching the result stream; the retrieval itself
        /// is started with CancellationToken.None.
        /// </summary>
        private async Task<Stream> GetContentStreamAsync(InitiatorContext initiatorContext, IServerSpace serverSpace, string path, CancellationToken cancellationToken)
        {
            var fileRetrieval = await _serverFileRetrieverService.GetServerFile(initiatorContext, serverSpace, _rootFolder, path, null, null, CancellationToken.None);

            fileRetrieval.DontTrack();

            return await fileRetrieval.GetResultStream(cancellationToken);
        }

        /// <summary>
        /// A null physical path means the node does not exist; otherwise only the check matching
        /// nodeType is made, and other types throw.
        /// </summary>
        private static bool CheckNodeExists(IComputingAgent agent, string physicalPath, NodeType nodeType)
        {
            if (physicalPath == null)
            {
                return false;
            }

            if (nodeType == NodeType.Directory)
            {
                return RunSync(() => agent.FileSystem.DirectoryExistsAsync(physicalPath));
            }

            if (nodeType == NodeType.File)
            {
                return RunSync(() => agent.FileSystem.FileExistsAsync(physicalPath));
            }

            throw new SystemFailureException("Unexpected NodeType: " + nodeType);
        }

        /// <summary>
        /// Returns true only when the path is null or neither a folder nor a file exists there;
        /// callers negate it to detect a name collision.
        /// </summary>
        private static bool CheckNodeNotExists(IComputingAgent agent, string physicalPath)
        {
            if (physicalPath == null)
            {
                return true;
            }

            if (RunSync(() => agent.FileSystem.DirectoryExistsAsync(physicalPath)))
            {
                return false;
            }

            if (RunSync(() => agent.FileSystem.FileExistsAsync(physicalPath)))
            {
                return false;
            }

            return true;
        }

        private static NodeBase ConvertDirectory(FolderItem folderItem, DirectoryNode parent)
        {
            // Creation time is left null; only the last access and last write times reported by
            // the agent are kept.
            var timeInfo = new NodeTimeInfo(
                null,
                folderItem.LastAccessTimeUtc,
                folderItem.LastWriteTimeUtc);

            // Directory is always set, and Hidden is added for hidden folders, so a hidden folder
            // gets Directory | Hidden, while a visible one gets Directory combined with Normal.
            FileAttributes attrs = FileAttributes.Directory |
                                   (folderItem.IsHidden ? FileAttributes.Hidden : FileAttributes.Normal);

            return new DirectoryNode(folderItem.Name, parent, timeInfo, new NodeAttributes(attrs));
        }

        private static NodeBase ConvertFile(FileItem fileItem, DirectoryNode parent)
        {
            var timeInfo = new NodeTimeInfo(
                null,
                fileItem.LastAccessTimeUtc,
                fileItem.LastWriteTimeUtc);

            // Files carry only Hidden or Normal; no other attribute from the agent's item is
            // mapped.
            FileAttributes attrs = (fileItem.IsHidden ? FileAttributes.Hidden : FileAttributes.Normal);

            return new FileNode(fileItem.Name, parent, timeInfo, new NodeAttributes(attrs));
        }
    }
}
