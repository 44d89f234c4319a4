/*
 * Provides the client's folder-level and bulk operations by handing the real work to features
 * resolved from _handler. Most methods follow one pattern: prepare the remote path through the
 * handler, obtain a session with GetOrOpenSession, wrap it with the command context in a
 * FileTransferHandlerContext, then call the resolved feature. DownloadFolderAsync walks the remote
 * tree with a stack, creates each local folder and downloads files through DownloadFileAsync. The
 * upload and delete methods check existence first or not, depending on their options, and either
 * turn a not-found into an exception or skip it.
 */
using Morph.DataDrivers.FileTransfer.Exceptions;
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.Models;

using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.FileTransfer.Service;

public abstract partial class FileTransferClient : IDisposable
{
  /// <summary>
  /// Checks that the file exists in the given folder on the server
  /// </summary>
  /// <param name="commandContext">Context</param>
  /// <param name="remoteFolderPath">Folder on the server</param>
  /// <param name="fileName">Name of the file in the folder</param>
  /// <param name="cancellationToken"></param>
  public async Task<bool?> FileExistsAsync(
    FileTransferCommandContextBase commandContext,
    string remoteFolderPath,
    string fileName,
    CancellationToken cancellationToken = default)
  {
    // A missing existence feature yields null instead of false, so callers can tell "cannot check"
    // apart from "does not exist".
    if (_handler.TryResolveFeature<ICanCheckIsRemoteFileExists>(out var canCheckIsRemoteFileExists))
    {
      var session = await _handler.GetOrOpenSession(commandContext, cancellationToken);
      var handlerContext = new FileTransferHandlerContext(session, commandContext);

      // The join uses the handler's PathCombine rather than Path.Combine, so the remote path
      // follows the handler's rules and not the local OS's separator.
      remoteFolderPath = _handler.PrepareRemoteFolderPath(remoteFolderPath);
      var remoteFilePath = _handler.PathCombine(remoteFolderPath, fileName);
      return await canCheckIsRemoteFileExists.IsRemoteFileExists(handlerContext, remoteFilePath, cancellationToken);
    }

    return null;
  }

  /// <summary>
  /// Downloads an entire folder
  /// </summary>
  /// <param name="commandContext">Context</param>
  /// <param name="destinationFolderPath">Local folder where to save the content downloaded</param>
  /// <param name="remoteFolderPath">Folder to download from the server</param>
  /// <param name="downloadFolderExistsOption">What do if the local folder exists</param>
  public virtual async Task DownloadFolderAsync(
    FileTransferCommandContextBase commandContext,
    string destinationFolderPath,
    string remoteFolderPath,
    DownloadFolderExistsOption downloadFolderExistsOption,
    CancellationToken cancellationToken = default
    )
  {
    // Whitespace-only paths are rejected before any local folder is created or the server is
    // contacted.
    if (String.IsNullOrWhiteSpace(destinationFolderPath))
      throw new ArgumentException("destinationFolderPath cannot be empty.", nameof(destinationFolderPath));
          
    // Ensure the folder exists
    FileSystemUtil.CheckFolder(destinationFolderPath, allowCreate: true);

    // This uses the class's own PrepareRemoteFolderPath, not the handler's, before checking
    // existence and listing.
    remoteFolderPath = PrepareRemoteFolderPath(remoteFolderPath);
    var remoteFolderExists = await FolderExistsAsync(commandContext, remoteFolderPath, cancellationToken);
    // The "is false" pattern throws only on a definite false; a null result (existence unknown)
    // lets the download go ahead.
    if (remoteFolderExists is false)
      throw new ServerFolderConflictException(remoteFolderPath, $"Remote folder {remoteFolderPath} doesn't exist");

    // The remote folder itself is recreated under the destination, named by
    // NixBasedPathUtil.GetFolderName, rather than copying its contents straight into
    // destinationFolderPath.
    destinationFolderPath = Path.Combine(destinationFolderPath, NixBasedPathUtil.GetFolderName(remoteFolderPath));
    // Only the Fail option rejects an existing local target; Overwrite and CopyMissingFiles
    // continue into it.
    if (Directory.Exists(destinationFolderPath) && downloadFolderExistsOption == DownloadFolderExistsOption.Fail)
      throw new ServerFolderConflictException(destinationFolderPath, $"Local destination folder {destinationFolderPath} already exists");

    // An explicit stack gives an iterative depth-first walk with no recursion; each entry pairs a
    // local target folder with the remote folder it mirrors.
    Stack<(string localDestinationFolderPath, string remoteFolderPath)> foldersToDownload = new ();
    foldersToDownload.Push(new (destinationFolderPath, remoteFolderPath));

    if (!Directory.Exists(destinationFolderPath))
      Directory.CreateDirectory(destinationFolderPath);

    while (foldersToDownload.Count > 0)
    {
      var (localDestinationFolderPath, remoteFolderPathEnumerated) = foldersToDownload.Pop();
            
      // Each popped folder is listed once; its subfolders are created locally before being pushed,
      // so every folder exists before its own files are downloaded into it.
      var folderContent = await ListFilesAndFoldersAsync(commandContext, remoteFolderPathEnumerated, cancellationToken);
      foreach (var subFolder in folderContent.Folders)
      {
        // Subfolder names come from the server listing, so they go through CombineWithinFolder
        // instead of a plain Path.Combine.
        var subFolderPath = CombineWithinFolder(localDestinationFolderPath, subFolder.Name);
        if (!Directory.Exists(subFolderPath))
          Directory.CreateDirectory(subFolderPath);

        // The remote side uses the Path reported by the listing instead of rebuilding it from the
        // name.
        foldersToDownload.Push(new (subFolderPath, subFolder.Path));
      }

      foreach (var file in folderContent.Files)
      {
        // Any option not listed below keeps DoNothing, so existing local files are left alone by
        // default.
        FileExistsOption fileExistsOption = FileExistsOption.DoNothing;
        // For example, Overwrite makes every file replace its local copy, while CopyMissingFiles
        // and Fail both map to DoNothing and keep files already present.
        switch (downloadFolderExistsOption)
        {
          case DownloadFolderExistsOption.Overwrite:
            fileExistsOption = FileExistsOption.Overwrite;
            break;
          case DownloadFolderExistsOption.CopyMissingFiles:
          case DownloadFolderExistsOption.Fail:
            fileExistsOption = FileExistsOption.DoNothing;
            break;
        }

        await DownloadFileAsync(
          commandContext,
          file.Path,
          localDestinationFolderPath,
          fileExistsOption,
          cancellationToken
        );
      }
    }
  }
  
  /// <summary>
  /// Joins a name onto a base folder and throws IOException when the result leaves it; with base
  /// "/tmp/out" and name "../etc" the full path is "/tmp/etc", which does not start with
  /// "/tmp/out/". The appended separator stops a sibling such as "/tmp/outside" from passing the
  /// prefix test, and the ordinal comparison is case-sensitive.
  /// </summary>
  private static string CombineWithinFolder(string baseFolderPath, string name)
  {
    var combinedPath = Path.Combine(baseFolderPath, name);
    var fullBasePath = Path.GetFullPath(baseFolderPath);
    var basePrefix = Path.EndsInDirectorySeparator(fullBasePath)
      ? fullBasePath
      : fullBasePath + Path.DirectorySeparatorChar;
    if (!Path.GetFullPath(combinedPath).StartsWith(basePrefix, StringComparison.Ordinal))
      throw new IOException($"Remote folder name {name} resolves outside of local folder {baseFolderPath}");
    return combinedPath;
  }

  /// <param name="commandContext">Context</param>
  public async Task UploadFolderAsync(
    FileTransferCommandContextBase commandContext,
    string sourceFolderPath,
    string destinationFolderPath,
    bool shouldMakeBackup,
    string? backupFolderNameOverride,
    CancellationToken cancellationToken = default)
  {
    if (String.IsNullOrWhiteSpace(destinationFolderPath))
      throw new ArgumentException("destinationFolderPath cannot be empty.", nameof(destinationFolderPath));

    // The source must already exist; CheckFolder is called with creation allowed only after that
    // test has passed.
    if (!Directory.Exists(sourceFolderPath))
      throw new DirectoryNotFoundException($"Local source folder {sourceFolderPath} doesn't exist");
    FileSystemUtil.CheckFolder(sourceFolderPath, true);
    //remote files separators have to be aligned.
    destinationFolderPath = _handler.PrepareRemoteFolderPath(destinationFolderPath);
    
    var session = await _handler.GetOrOpenSession(commandContext, cancellationToken);
    var handlerContext = new FileTransferHandlerContext(session, commandContext);
    
    // When the handler asks for explicit type checks, the destination is prepared as a file path
    // and probed with the file-existence feature, and any existing entry there aborts the upload
    // before anything is sent.
    if (_handler.ExplicitlyCheckEntityType)
    {
      var remoteFilePath = _handler.PrepareRemoteFilePath(destinationFolderPath);
      var remoteFileExists = await _handler.GetFeature<ICanCheckIsRemoteFileExists>()
        .IsRemoteFileExists(handlerContext, remoteFilePath, cancellationToken);
      if (remoteFileExists)
        throw new Exception($"Couldn't upload folder: remote folder already exists: {remoteFilePath}");
    }

    // The whole folder goes to the feature in one call with the backup settings; there is no
    // per-file fallback, so handlers without this feature throw NotSupportedException.
    if (_handler.TryResolveFeature<ICanUploadEntireFolderAsync>(out var uploadFolderAsync))
      await uploadFolderAsync.UploadEntireFolderAsync(
        handlerContext,
        sourceFolderPath, 
        shouldMakeBackup,
        backupFolderNameOverride,
        destinationFolderPath, 
        cancellationToken);
    else
      throw new NotSupportedException();

    // The optional post-upload routine runs only after UploadEntireFolderAsync has returned
    // without throwing.
    if (_handler.TryResolveFeature<IShouldDoPostUploadRoutineAsync>(out var postUploadRoutine))
      await postUploadRoutine.DoPostUploadRoutine(handlerContext, cancellationToken);
  }

  public async Task DeleteFolderAsync(
    FileTransferCommandContextBase commandContext,
    string folderPath, 
    CancellationToken cancellationToken = default,
    FolderNotFoundOption folderNotFoundOption = FolderNotFoundOption.Fail)
  {
    // Cancellation is checked before validation, so a cancelled token throws even for an empty
    // path.
    cancellationToken.ThrowIfCancellationRequested();
    
    if (String.IsNullOrWhiteSpace(folderPath))
      throw new ArgumentException("folderPath cannot be empty.", nameof(folderPath));

    folderPath = _handler.PrepareRemoteFolderPath(folderPath);
    var session = await _handler.GetOrOpenSession(commandContext, cancellationToken);
    var handlerContext = new FileTransferHandlerContext(session, commandContext);
    
    // The existence pre-check runs only under Fail. Without the feature, a missing folder is still
    // caught through the exception from the delete call.
    if (_handler.TryResolveFeature<ICanCheckIsRemoteFolderExists>(out var canCheckIsRemoteFolderExists)
      && folderNotFoundOption == FolderNotFoundOption.Fail)
    {
      var remoteDestinationExists = await canCheckIsRemoteFolderExists.IsRemoteFolderExists(handlerContext, folderPath, cancellationToken);
      // A null result (existence unknown) is not treated as missing, so the delete is still
      // attempted.
      if (remoteDestinationExists == false)
        throw new ServerFolderNotFoundException(folderPath, $"Can't delete remote folder {folderPath}, it doesn't exist.");
    }

    try
    {
      // Under Fail, a not-found raised by the delete is rethrown with the same message as the
      // pre-check; under other options it is swallowed and the method returns normally.
      await _handler.GetFeature<ICanDeleteFolder>().DeleteFolderAsync(handlerContext, folderPath, cancellationToken);
    }
    catch (ServerFolderNotFoundException)
    {
      if (folderNotFoundOption == FolderNotFoundOption.Fail)
        throw new ServerFolderNotFoundException(folderPath, $"Can't delete remote folder {folderPath}, it doesn't exist.");
    }
  }

  /// <summary>
  /// Deletes files on the server
  /// </summary>
  /// <exception cref="ArgumentNullException"></exception>
  /// <exception cref="NotSupportedException"></exception>
  public virtual async Task DeleteListOfFiles(
    FileTransferCommandContextBase commandContext,
    IEnumerable<string> filePathEnumeration,
    CancellationToken cancellationToken = default,
    FileNotFoundOption deleteOption = FileNotFoundOption.None)
  {
    // Both arguments are validated before the feature lookup, so nulls throw ArgumentNullException
    // even on handlers that cannot delete lists.
    if (commandContext == null) throw new ArgumentNullException(nameof(commandContext));
    if (filePathEnumeration == null) throw new ArgumentNullException(nameof(filePathEnumeration));
    if (_handler.TryResolveFeature<ICanDeleteListOfFiles>(out var canDeleteListOfFiles)) 
    {
      cancellationToken.ThrowIfCancellationRequested();
      // No file to delete
      if (filePathEnumeration.Any())
      {
        var session = await _handler.GetOrOpenSession(commandContext, cancellationToken);
        var handlerContext = new FileTransferHandlerContext(session, commandContext);
        // Select is lazy, so the caller's enumeration is iterated again by Any, by the pre-check
        // loop and by the delete loop; it must yield the same items each time, and
        // PrepareRemoteFilePath runs once per item per pass.
        var list = filePathEnumeration.Select(_handler.PrepareRemoteFilePath);
        switch (deleteOption)
        {
          // Stop at the first file that doesn't exist
          case FileNotFoundOption.HaltProjectExecution:
            // Every file is checked before any deletion starts, so one missing file under HaltProjectExecution
            // leaves all files in place.
            foreach (var filePath in list)
            {
              cancellationToken.ThrowIfCancellationRequested();
              // The existence check comes from the same feature object that deletes, so no
              // separate feature is needed for the pre-check.
              var remoteFileExists =
                await canDeleteListOfFiles.IsRemoteFileExists(handlerContext, filePath, cancellationToken);
              if (remoteFileExists == false)
                throw new ServerFileNotFoundException(filePath, $"File {filePath} doesn't exist on server.");
            }
            break;
          // Remove only files in the list that exist
          case FileNotFoundOption.None:
            // No pre-check runs here; missing files are only detected by the exception in the
            // delete loop below.
            break;
          // Couldn't happen
          default:
            // Any FileNotFoundOption value other than HaltProjectExecution or None throws here, before anything is
            // deleted.
            throw new NotImplementedException($"Option {deleteOption} isn't implemented");
        }
        
        // Delete all the files one by one
        foreach (var remoteFilePath in list)
        {
          // Checking between deletions means a cancellation stops the loop midway, and files
          // already deleted stay deleted.
          cancellationToken.ThrowIfCancellationRequested();
          try
          {
            // Under HaltProjectExecution, a file that disappears after the pre-check still throws here, because
            // the catch filter only applies to None.
            await canDeleteListOfFiles.DeleteFileAsync(handlerContext, remoteFilePath, cancellationToken);
          }
          catch (ServerFileNotFoundException) when (deleteOption == FileNotFoundOption.None)
          {
            // Missing files are skipped
          }
        }
      }
    }
    else
      throw new NotSupportedException("Deleting a list of files isn't supported.");
  }
}
