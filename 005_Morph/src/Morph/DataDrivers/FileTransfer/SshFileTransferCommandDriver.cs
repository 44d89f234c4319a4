/*
 * Runs SSH file-transfer commands by calling SFTP or SCP clients, with one public method for each
 * kind of command. Each method first resolves its path arguments from the command's settings,
 * using the owning module's parameters and the action's first input. It then creates a new client
 * bound to the stored connector and the chosen session pool, makes one client call, and disposes
 * the client when it returns. GetSessionPool picks the pool on every call, so a connector that
 * disables pooling gets a pool-less instance even when a shared pool was injected. The listing
 * methods reshape the client's results into field arrays; the other methods return nothing or pass
 * the client's result through unchanged.
 */
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.Service;
using Morph.DataDrivers.FileTransfer.SessionPool;
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;
using Morph.CSContracts;

namespace Morph.DataDrivers.FileTransfer
{
    /// <summary>
    /// SSH file transfer command driver (SCP, SFTP)
    /// </summary>
    public class SshFileTransferCommandDriver
    {
        /// <summary>
        /// Connector that holds the SSH settings. Every client built here receives it, and its
        /// DisableSessionPool flag decides which pool those clients get. The constructor rejects
        /// null for it.
        /// </summary>
        private readonly SshDataConnector _sshDataConnector;
        /// <summary>
        /// Pool injected by the caller and stored as given. Clients receive it only when the
        /// connector allows pooling.
        /// </summary>
        private readonly IFileSessionPool _fileSessionPool;
        
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="sshDataConnector">SSH connector</param>
        /// <param name="fileSessionPool">Session pool</param>
        public SshFileTransferCommandDriver(SshDataConnector sshDataConnector, IFileSessionPool fileSessionPool)
        {
            _sshDataConnector = sshDataConnector ?? throw new ArgumentNullException(nameof(sshDataConnector));
            _fileSessionPool = fileSessionPool;
        }

        /// <summary>
        /// Returns NoFileSessionPool.Instance when the connector disables pooling, and the injected
        /// pool otherwise. The flag is read on every command rather than once in the constructor.
        /// </summary>
        private IFileSessionPool GetSessionPool()
        {
            if (_sshDataConnector.DisableSessionPool) return NoFileSessionPool.Instance;
            return _fileSessionPool;
        }

        /// <summary>
        /// List files on SFTP server
        /// </summary>
        public async Task<Field[]> ListFilesAsync(FileTransferCommandSftpListFiles command, Project project,
            CancellationToken cancellationToken)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            if (project == null) throw new ArgumentNullException(nameof(project));
            // The client lives only for this call. The using declaration disposes it when the
            // method returns or throws, after the awaited listing has finished.
            using var client = new SftpFileTransferClient(_sshDataConnector, GetSessionPool());
            // The remote folder is resolved from the command's setting with the module parameters
            // and the action's first input, as every remote path in this class is. The final false
            // is passed to the client unchanged.
            var filesList = await client.ListFilesAsync(FileTransferCommandContextBase.DefaultContext,
                command.RemoteFolderPath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput),
                cancellationToken, false);
            // Maps the client's file list onto the columns configured on the command, which gives
            // the field array returned to the caller.
            return CloudFilesHelper.ConvertCloudFilesListToFiledSet(filesList, command.Columns, cancellationToken);
        }

        /// <summary>
        /// List folders with SFTP LIST command
        /// </summary>
        public async Task<Field[]> ListFoldersAsync(FileTransferCommandSftpListFolders command, Project project,
            CancellationToken cancellationToken)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            if (project == null) throw new ArgumentNullException(nameof(project));
            using var client = new SftpFileTransferClient(_sshDataConnector, GetSessionPool());
            var foldersList = await client.ListFoldersAsync(FileTransferCommandContextBase.DefaultContext,
                command.RemoteFolderPath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput), cancellationToken);
            // Folder results go through the folder converter, shaped by the same configured
            // columns as the file listing.
            return CloudFilesHelper.ConvertCloudFoldersListToFiledSet(foldersList, command.Columns, cancellationToken);
        }

        /// <summary>
        /// Upload files to SFTP server 
        /// </summary>
        public async Task UploadFilesAsync(FileTransferCommandSftpUpload command, 
            Project project,
            CancellationToken cancellationToken)
        {
            using var client = new SftpFileTransferClient(_sshDataConnector, GetSessionPool());
            var remoteFolderPath = command.RemoteFolderPath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);
            // Resolves the local path against the project into an absolute folder (Item1) and a
            // file name (Item2). The client receives them as two separate arguments, folder first.
            var filePathData = command.LocalFilePath.GetAbsoluteDirAndFileName(project,
                                    command.Action.Module.Parameters,
                                    command.Action.FirstInput);
            // The command's FileExistsOption and DontUseTempFiles flag are passed to the client
            // unchanged, after the remote folder.
            await client.UploadManyFilesAsync(FileTransferCommandContextBase.DefaultContext, filePathData.Item1,
                    filePathData.Item2, remoteFolderPath, command.FileExistsOption,
                    command.DontUseTempFiles, cancellationToken);
        }

        /// <summary>
        /// Upload files to SCP server 
        /// </summary>
        public async Task UploadFilesAsync(FileTransferCommandScpUpload command, Project project,
            CancellationToken cancellationToken)
        {
            using var client = new ScpFileTransferClient(_sshDataConnector, GetSessionPool());
            var remoteFolderPath = command.RemoteFolderPath.GetTextValue(
                command.Action.Module.Parameters,
                command.Action.FirstInput);
            var filePathData = command.LocalFilePath.GetAbsoluteDirAndFileName(project,
                command.Action.Module.Parameters,
                command.Action.FirstInput);
            // SCP upload commands supply no conflict or temp-file settings here. The client
            // therefore always receives the default FileExistsOption value and false for the
            // temp-file flag.
            await client.UploadManyFilesAsync(FileTransferCommandContextBase.DefaultContext, filePathData.Item1,
                filePathData.Item2, remoteFolderPath, default(FileExistsOption), false,
                cancellationToken);
        }

        /// <summary>
        /// Download files from SFTP server 
        /// </summary>
        public async Task DownloadFilesAsync(FileTransferCommandSftpDownload command, 
            Project project,
            CancellationToken cancellationToken)
        {
            using var client = new SftpFileTransferClient(_sshDataConnector, GetSessionPool());
            var remoteFilePath = command.RemoteFilePath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);
            var localFolderPath = command.LocalFolderPath.GetAbsolutePathValue(project, command.Action.Module.Parameters, command.Action.FirstInput);
            await client.DownloadManyFilesAsync(FileTransferCommandContextBase.DefaultContext, remoteFilePath,
                localFolderPath, command.FileExistsOption, cancellationToken);
        }

        /// <summary>
        /// Download files from SCP server 
        /// </summary>
        public async Task DownloadFilesAsync(FileTransferCommandScpDownload command, 
            Project project,
            CancellationToken cancellationToken)
        {
            // Both paths are resolved before the client is created. The remote path is then
            // treated as a single file name, not a pattern.
            var remoteFilePath = command.RemoteFilePath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);
            var localFolderPath = command.LocalFolderPath.GetAbsolutePathValue(project, command.Action.Module.Parameters, command.Action.FirstInput);
            using var client = new ScpFileTransferClient(_sshDataConnector, GetSessionPool());
            // The check runs after the client is constructed but before any transfer. A remote
            // path that IsWildCard flags fails the command with this message, and the using
            // declaration still disposes the client.
            if(FilesFilterUtil.IsWildCard(remoteFilePath)) throw new Exception("Wildcards are not supported for SCP download. You can download a file specifying its full name.");

            // The SFTP overload calls the multi-file download, but this one calls
            // DownloadFileAsync with the one resolved remote path.
            await client.DownloadFileAsync(FileTransferCommandContextBase.DefaultContext, remoteFilePath,
                localFolderPath, command.FileExistsOption, cancellationToken);
        }

        /// <summary>
        /// Delete file on SFTP server  
        /// </summary>
        public async Task<string[]> DeleteFileAsync(FileTransferCommandSftpDeleteFile command, Project project,
            CancellationToken cancellationToken)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            if (project == null) throw new ArgumentNullException(nameof(project));
            using var client = new SftpFileTransferClient(_sshDataConnector, GetSessionPool());
            var remoteFilePath = command.RemoteFilePath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);
            // Returns the string array produced by the client's multi-file delete. The command's
            // FileNotFoundOption is passed through for the client to apply.
            return await client.DeleteManyFilesAsync(FileTransferCommandContextBase.DefaultContext, remoteFilePath, 
                command.FileNotFoundOption, cancellationToken);
        }

        /// <summary>
        /// Create folder on SFTP server
        /// </summary>
        public async Task CreateFolderAsync(FileTransferCommandSftpCreateFolder command, 
            Project project,
            CancellationToken cancellationToken)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            if (project == null) throw new ArgumentNullException(nameof(project));
            using var client = new SftpFileTransferClient(_sshDataConnector, GetSessionPool());
            // The parent folder and the folder name are resolved separately from the command and
            // joined just below.
            var parentFolderPath = command.ParentFolderPath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);
            var folderName = command.FolderName.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);
            // SFTP create folder expects a full path. Combine the parent path with the folder name.
            var fullFolderPath = NixBasedPathUtil.Combine(parentFolderPath, folderName);
            // The combined path and the command's FolderExistsOption go to the client unchanged.
            await client.CreateFolderAsync(FileTransferCommandContextBase.DefaultContext, fullFolderPath, 
                command.FolderExistsOption, cancellationToken);
        }

        /// <summary>
        /// Rename folder on SFTP server
        /// </summary>
        public async Task RenameFolderAsync(FileTransferCommandSftpRenameFolder command, 
            Project project,
            CancellationToken cancellationToken)
        {
            // Only command is checked for null, because this method never uses project.
            if (command == null) throw new ArgumentNullException(nameof(command));
            using var client = new SftpFileTransferClient(_sshDataConnector, GetSessionPool());
            var remoteFolderPath = command.RemoteFolderPath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);
            var newName = command.NewName.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);
            // SFTP rename folder expects a new full path. Keep the parent folder and replace the last path segment.
            var parentFolderPath = NixBasedPathUtil.GetParentFolderPath(remoteFolderPath);
            // The new name is joined to the parent of the current folder path, so the target stays
            // beside the original folder.
            var newFolderPath = NixBasedPathUtil.Combine(parentFolderPath, newName);
            // The client receives the old and new full paths, plus the command's not-found and
            // already-exists options in that order.
            await client.RenameFolderAsync(
                FileTransferCommandContextBase.DefaultContext, 
                remoteFolderPath, 
                newFolderPath, 
                command.FolderNotFoundOption,
                command.FolderExistsOption,
                cancellationToken);
        }

        /// <summary>
        /// Delete folder on SFTP server
        /// </summary>
        public async Task DeleteFolderAsync(FileTransferCommandSftpDeleteFolder command, 
            Project project,
            CancellationToken cancellationToken)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            if (project == null) throw new ArgumentNullException(nameof(project));
            using var client = new SftpFileTransferClient(_sshDataConnector, GetSessionPool());
            var remoteFolderPath = command.RemoteFolderPath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);
            // The command's FolderNotExistsOption is passed through for the client to apply to a
            // folder that is absent.
            await client.DeleteFolderAsync(FileTransferCommandContextBase.DefaultContext, remoteFolderPath,
                command.FolderNotExistsOption, cancellationToken);
        }

        /// <summary>
        /// Rename file on SFTP server
        /// </summary>
        public async Task RenameFileAsync(FileTransferCommandSftpRenameFile command, 
            Project project,
            CancellationToken cancellationToken)
        {
            // As with folder renaming, project is unused here, so only command is checked for
            // null.
            if (command == null) throw new ArgumentNullException(nameof(command));
            using var client = new SftpFileTransferClient(_sshDataConnector, GetSessionPool());
            var oldFilePath = command.OldFilePath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);
            var newName = command.NewName.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);
            // SFTP rename file expects a new full path. Keep the parent folder and replace the last path segment.
            var parentFolderPath = NixBasedPathUtil.GetParentFolderPath(oldFilePath);
            // The target path is built from the old file's parent folder and the resolved new
            // name.
            var newFilePath = NixBasedPathUtil.Combine(parentFolderPath, newName);
            // Mirrors the folder rename: old path, new path, then the not-found and already-exists
            // options taken from the command.
            await client.RenameFileAsync(
                FileTransferCommandContextBase.DefaultContext, 
                oldFilePath, 
                newFilePath, 
                command.FileNotFoundOption,
                command.FileExistsOption,
                cancellationToken);
        }
    }
}
