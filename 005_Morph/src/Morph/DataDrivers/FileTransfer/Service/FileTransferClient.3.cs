using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.Exceptions;
using Morph.DataDrivers.FileTransfer.Handlers;

// disable nullable reference
#nullable disable

namespace Morph.DataDrivers.FileTransfer.Service
{
    /// <summary>
    /// Base class for file transfer operations. 
    /// The main client for remote file system operations.
    /// </summary>
    public abstract partial class FileTransferClient : IDisposable
    {
        /// <summary>
        /// Uploads a local folder with all its subfolders and files into the remote folder.
        /// Missing remote folders are created.
        /// </summary>
        /// <param name="localFolderPath">Local folder to upload.</param>
        /// <param name="remoteFolderPath">Remote folder that receives the uploaded folder.</param>
        /// <exception cref="ServerFolderConflictException">The remote folder already exists and <paramref name="existsOption"/> is set to <see cref="UploadFolderExistsOption.Fail"/>.</exception>
        public async Task CreateFolderTreeAsync(FileTransferCommandContextBase context, string localFolderPath, string remoteFolderPath, UploadFolderExistsOption existsOption, CancellationToken cancellationToken)
        {
            // An empty or blank remote path falls back to the configured upload root alias.
            if (string.IsNullOrWhiteSpace(remoteFolderPath))
                remoteFolderPath = LocalizeString.Param("UploadRootAlias");
            if (!Directory.Exists(localFolderPath))
                throw new DirectoryNotFoundException($"Local source folder {localFolderPath} doesn't exist");
            FileSystemUtil.CheckFolder(localFolderPath, true);
            remoteFolderPath = PrepareRemoteFolderPath(remoteFolderPath);
            // The uploaded folder keeps its local name inside the target, e.g. local "C:/data/in"
            // into "/up" gives "/up/in".
            var remoteFolder = NixBasedPathUtil.Combine(remoteFolderPath, NixBasedPathUtil.GetFolderName(localFolderPath));

            // Only Fail checks the target folder up front; with Delete or Overwrite an existing
            // remote folder is reused and the upload goes on into it.
            if (existsOption == UploadFolderExistsOption.Fail)
            {
                if (await FolderExistsAsync(context, remoteFolder, cancellationToken) == true)
                    throw new ServerFolderConflictException(remoteFolder, string.Concat(LocalizeString.Param("ResultFolder"), remoteFolder, LocalizeString.Param("ExistsSuffix")));
            }

            // The tree is walked depth-first with an explicit stack, so deep local trees cause no
            // recursion; each entry pairs a local folder with the remote folder that mirrors it.
            var folderStack = new Stack<(string localFolder, string remoteFolder)>();
            folderStack.Push((localFolderPath, remoteFolder));
            // The root remote folder is created before the loop because the loop only creates
            // subfolders; DoNothing keeps this from failing when the folder already exists.
            await CreateFolderAsync(context, remoteFolder, FailDoNothingOption.DoNothing, cancellationToken);
            while (folderStack.Count > 0)
            {
                var (localFolder, remoteParentFolder) = folderStack.Pop();
                foreach (var directory in Directory.GetDirectories(localFolder, "*", SearchOption.TopDirectoryOnly))
                {
                    // Example: local "C:/data/in/sub" under remote parent "/up/in" becomes
                    // "/up/in/sub".
                    var remoteSubFolder = PrepareRemoteFolderPath(NixBasedPathUtil.Combine(remoteParentFolder, Path.GetFileName(directory)));
                    if (await FolderExistsAsync(context, remoteSubFolder, cancellationToken) == false)
                        await CreateFolderAsync(context, remoteSubFolder, FailDoNothingOption.DoNothing, cancellationToken);
                    // A subfolder is pushed only after its remote folder exists, so files popped
                    // later always have a target folder.
                    folderStack.Push((directory, remoteSubFolder));
                }
                foreach (var file in Directory.GetFiles(localFolder, "*", SearchOption.TopDirectoryOnly))
                {
                    // Defaults to failing on an existing file, so an option value not listed in
                    // the switch below never overwrites.
                    var fileExistsOption = FileExistsOption.FailOnExists;
                    switch (existsOption)
                    {
                        case UploadFolderExistsOption.Fail:
                        case UploadFolderExistsOption.Delete:
                            fileExistsOption = FileExistsOption.FailOnExists;
                            break;
                        case UploadFolderExistsOption.Overwrite:
                            fileExistsOption = FileExistsOption.Replace;
                            break;
                    }
                    // Files go into the remote folder paired with the popped local folder, never
                    // the root.
                    await UploadFileAsync(context, file, remoteParentFolder, fileExistsOption, true, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Deletes all files in the given file transfer path.
        /// </summary>
        /// <param name="path">File transfer path that may contain wildcards. The file transfer path can have the following format: /folder_name/file_name. If the folder path is empty, then the file path represents the file name.</param>
        /// <param name="fileNotFoundOption">
        /// Determines what happens if no files match a wildcard pattern.
        /// If is set to <see cref="FileNotFoundOption.Fail"/>, the returned array holds a message about the missing files.
        /// </param>
        /// <exception cref="ArgumentException"/>
        /// <exception cref="SystemFailureException"/>
        public async Task<string[]> DeleteFilesAsync(FileTransferCommandContextBase context, string path, FileNotFoundOption fileNotFoundOption, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentException(LocalizeString.Param("PathIsEmptyMessage"), nameof(path));

            // The path is normalized before splitting so that the folder and file name parts come
            // from one canonical form.
            path = NixBasedPathUtil.PreparePath(path, allowSimpleRoot: false, isRemoteFileSystem: true, containsFileName: false)!;
            var (folder, fileName) = NixBasedPathUtil.SplitPath(path);
            folder = NixBasedPathUtil.PreparePath(folder, false, true, false)!;
            // A bare file name with no folder is rejected here, before any session is opened.
            if (string.IsNullOrWhiteSpace(folder))
                throw new SystemFailureException(LocalizeString.Param("EmptyFolderPathNotAllowedMessage"));

            // A name without wildcards is deleted directly, and the not-found option is passed on
            // to that single delete.
            if (FilesFilterUtil.IsWildCard(fileName) == false)
            {
                await DeleteFileAsync(context, path, fileNotFoundOption, cancellationToken);
                return Array.Empty<string>();
            }
            var result = new string[] { };
            var ctx = await _handler.GetOrOpenSession(context, cancellationToken);
            var handlerContext = new FileTransferHandlerContext(ctx, context);
            // throwIfNotFound is false, so a missing folder gives an empty listing and is treated
            // like a pattern with no matches.
            var listFilesResult = await ListEntitiesCoreAsync(handlerContext, BrowseEntityTypes.Files, folder, cancellationToken, throwIfNotFound: false);
            var filteredFiles = FilesFilterUtil.FilterFilesList<CloudFileInfo>(listFilesResult.Files, f => f.Name, InputFileSearchMode.Wildcards, fileName, false).ToArray();
            // With Fail, no matches is reported in the returned array rather than thrown; with any
            // other option the result stays empty.
            if (fileNotFoundOption == FileNotFoundOption.Fail && filteredFiles.Length == 0)
                result = ["No file for pattern"];
            foreach (var file in filteredFiles)
                await DeleteFileCoreAsync(handlerContext, file.Path, FileNotFoundOption.NoAction, cancellationToken);
            return result;
        }

        /// <summary>
        /// Copies content of the remote folder to another remote folder.
        /// The client will create the destination folder if it doesn't exist.
        /// If the destination folder exists and the file with the same name is found, 
        /// the specified <see cref="CopyFolderExistsOption"/> option will determine the client actions.
        /// </summary>
        /// <param name="fromFolder">Remote source folder.</param>
        /// <param name="toFolder">Remote destination folder.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="existsOption">File overwrite option.</param>
        /// <exception cref="ArgumentException">Occurs when source is not specified.</exception>
        /// <exception cref="ServerFolderNotFoundException">Throws when source folder doesn't exist.</exception> 
        /// <exception cref="ServerFolderConflictException">Throws then destination folder already exists but <see cref="CopyFolderExistsOption"/> is set to <see cref="CopyFolderExistsOption.Fail"/>.</exception>
        public async Task CopyRemoteFolderAsync(FileTransferCommandContextBase context, string fromFolder, string toFolder, CopyFolderExistsOption existsOption, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (string.IsNullOrWhiteSpace(fromFolder))
                throw new ArgumentException(LocalizeString.Param("SourceNotSpecifiedMessage"), nameof(fromFolder));
            fromFolder = _handler.PrepareRemoteFolderPath(fromFolder);
            toFolder = _handler.PrepareRemoteFolderPath(toFolder);
            var handler = await _handler.GetOrOpenSession(context, cancellationToken);
            var ctx = new FileTransferHandlerContext(handler, context);
            // The copy lands in a folder named after the source's last segment, e.g. "/a/reports"
            // into "/b" gives "/b/reports".
            var remoteFolder = NixBasedPathUtil.Combine(toFolder, NixBasedPathUtil.GetFolderName(fromFolder));
            // The source is checked before the destination so a missing source is reported even
            // when the destination conflicts.
            if (await FolderExistsAsync(context, fromFolder, cancellationToken) == false)
                throw new ServerFolderNotFoundException(fromFolder, string.Concat(LocalizeString.Param("ResultFolder"), fromFolder, LocalizeString.Param("NotExistsSuffix")));
            // Only Fail rejects an existing destination; other options merge into it file by file.
            if (await FolderExistsAsync(context, remoteFolder, cancellationToken) == true && existsOption == CopyFolderExistsOption.Fail)
                throw new ServerFolderConflictException(remoteFolder, string.Concat(LocalizeString.Param("ResultFolder"), remoteFolder, LocalizeString.Param("ExistsSuffix")));

            // Despite the tuple names, both paths are remote: the first is the source folder, the
            // second its copy.
            var folderStack = new Stack<(string localFolder, string remoteFolder)>();
            folderStack.Push((fromFolder, remoteFolder));
            await CreateFolderAsync(context, remoteFolder, FailDoNothingOption.DoNothing, cancellationToken);

            while (folderStack.Count > 0)
            {
                var (localFolder, remoteParentFolder) = folderStack.Pop();
                // Paths pushed from listings are normalized again, since entry paths may not be in
                // prepared form.
                localFolder = PrepareRemoteFolderPath(localFolder);
                remoteParentFolder = PrepareRemoteFolderPath(remoteParentFolder);
                var contents = await ListFilesAndFoldersAsync(context, localFolder, cancellationToken);

                foreach (var folder in contents.Folders)
                {
                    var folderRemotePath = PrepareRemoteFolderPath(NixBasedPathUtil.Combine(remoteParentFolder, folder.Name));
                    if (await FolderExistsAsync(context, folderRemotePath, cancellationToken) == false)
                        await CreateFolderAsync(context, folderRemotePath, FailDoNothingOption.DoNothing, cancellationToken);
                    folderStack.Push((folder.Path, folderRemotePath));
                }
                foreach (var file in contents.Files)
                {
                    var filePath = PrepareRemoteFilePath(NixBasedPathUtil.Combine(remoteParentFolder, file.Name));
                    // Each file is checked against the destination separately, so Skip and
                    // Overwrite apply per file, not per folder.
                    if (await FileExistsAsync(context, filePath, cancellationToken) == true)
                    {
                        if (existsOption == CopyFolderExistsOption.Skip)
                            continue;
                        else if (existsOption == CopyFolderExistsOption.Overwrite)
                            await DeleteFileAsync(context, filePath, FileNotFoundOption.NoAction, cancellationToken);
                    }
                    // For any option other than Skip or Overwrite, an existing file is copied over
                    // without a prior delete, and the outcome depends on the handler.
                    await _handler.GetFeature<ICanCopyFile>().CopyFileAsync(ctx, file.Path, remoteParentFolder, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Lists files and folders in the selected file transfer folder. 
        /// </summary>
        /// <param name="sourcePath">File transfer path.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Files in the folder</returns>
        public async Task<ListCloudFilesResult> ListFilesAndFoldersAsync(FileTransferCommandContextBase context, string sourcePath, CancellationToken cancellationToken)
        {
            // Listing throws when the folder is missing, unlike the listing used for wildcard
            // deletes.
            var handler = await _handler.GetOrOpenSession(context, cancellationToken);
            var ctx = new FileTransferHandlerContext(handler, context);
            return await ListEntitiesCoreAsync(ctx, BrowseEntityTypes.FilesAndFolders, sourcePath, cancellationToken, throwIfNotFound: true);
        }
    }
}
