/*
 * Connects the program's file transfer handler contracts to SSH.NET's SftpClient, so that files
 * and folders on an SFTP server can be downloaded, uploaded, listed, checked, renamed, created and
 * deleted. Every operation gets its SftpClient through GetSession from the session held on the
 * handler context, so a session must already have been opened by GetOrOpenSession.
 * GetOrOpenSession either connects directly through SftpAuthentificationBroker or borrows a
 * session from the shared pool, keyed by the connector's id. Missing-path and permission-denied
 * errors from the library are rethrown as the program's own exceptions. In the methods that check
 * for it, any failure that happens after the token was cancelled becomes an
 * OperationCanceledException.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.Exceptions;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.SessionPool;
using Newtonsoft.Json;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;
using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Handlers;

/// <summary>
/// The connector supplies the settings used when sessions are opened and pooled. The session pool
/// goes to the base class and is reached below through its SessionPool property.
/// </summary>
public class SftpFileTransferHandler(SshDataConnector sshDataConnector, IFileSessionPool sessionPool)
    : FileTransferHandlerBase(sessionPool), ICanCheckIsRemoteFileExists, ICanDeleteFileAsync, ICanDownloadFileStreamAsync, ICanListFilesAsync,
                                                 ICanUploadFileStreamAsync, ICanRenameFileAsync, IShouldUploadViaTempFileAsync, IKnowPathCombine,
                                                 ICanCheckIsRemoteFolderExists, ICanCreateFolder, ICanRenameFolder, ICanDeleteFolder
{
    /// <summary>
    /// A null connector fails at construction, so no later use of SshDataConnector needs a null
    /// check.
    /// </summary>
    private readonly SshDataConnector _sshDataConnector = sshDataConnector ?? throw new ArgumentNullException(nameof(sshDataConnector));

    public SshDataConnector SshDataConnector => _sshDataConnector;

    /// <summary>
    /// Every operation fetches its client here. If closing the session has been requested, a plain
    /// Exception is thrown before any command is sent on it.
    /// </summary>
    private SftpClient GetSession(FileTransferHandlerContext context)
    {
        if (context.Session.IsSessionCloseRequested)
        {
            throw new Exception("Session has been closed.");
        }

        return context.Session.GetSession<SftpClient>();
    }

    /// <summary>
    ///     Supports downloading a file stream from SFTP server into a file stream.
    /// </summary>
    /// <param name="context">The context of the destination file.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public async Task<Tuple<string, long?>> DownloadFileAsync(FileTransferHandlerContext context, string remoteSourceFile, Stream destinationStream,
                                                              CancellationToken cancellationToken)
    {
        if (context == null)
        {
            throw new ArgumentNullException(nameof(context));
        }

        // Task.Run moves the blocking SSH.NET wait onto a thread-pool thread. Passing the token
        // means a token that is already cancelled stops the delegate from starting.
        return await Task.Run(() =>
                              {
                                  cancellationToken.ThrowIfCancellationRequested();

                                  try
                                  {
                                      var client = GetSession(context);
                                      // The cast to SftpDownloadAsyncResult exposes the cancel
                                      // flag and the DownloadedBytes count used below;
                                      // BeginDownloadFile starts the transfer without waiting for
                                      // it.
                                      var downloadAsyncResult = client.BeginDownloadFile(remoteSourceFile, destinationStream) as SftpDownloadAsyncResult;
                                      // Returns as soon as either the download finishes or the
                                      // token is cancelled, so a cancellation does not wait for
                                      // the whole file.
                                      WaitHandle.WaitAny([downloadAsyncResult.AsyncWaitHandle, cancellationToken.WaitHandle]);
                                      if (cancellationToken.IsCancellationRequested)
                                      {
                                          // Sets the result's cancel flag. EndDownloadFile is
                                          // still called below to finish the operation and to
                                          // surface any error the transfer raised.
                                          downloadAsyncResult.IsDownloadCanceled = true;
                                      }

                                      client.EndDownloadFile(downloadAsyncResult);
                                      // A cancelled download throws here, and the filtered catch
                                      // below turns it into an OperationCanceledException that
                                      // carries the caller's token.
                                      cancellationToken.ThrowIfCancellationRequested();
                                      // Pairs the second part that NixBasedPathUtil.SplitPath
                                      // yields for the remote path with the downloaded byte count,
                                      // converted to a nullable long.
                                      return Tuple.Create(NixBasedPathUtil.SplitPath(remoteSourceFile).Item2, (long?)(long)downloadAsyncResult.DownloadedBytes);
                                  }
                                  catch (Exception) when (cancellationToken.IsCancellationRequested)
                                  {
                                      // This filter is tried before the general catch, so any
                                      // failure while the token is cancelled, including errors
                                      // from the stopped transfer, is reported as cancellation
                                      // rather than as a download error.
                                      throw new OperationCanceledException(cancellationToken);
                                  }
                                  catch (Exception ex)
                                  {
                                      // Both a missing path and a denied permission become
                                      // ServerFileNotFoundException naming the remote file; every
                                      // other error is wrapped with the original kept as the inner
                                      // exception.
                                      if (ex is SftpPathNotFoundException)
                                      {
                                          throw new ServerFileNotFoundException(remoteSourceFile, $"File <{remoteSourceFile}> not found.");
                                      }

                                      if (ex is SftpPermissionDeniedException)
                                      {
                                          throw new ServerFileNotFoundException(remoteSourceFile, $"Permission denied to rename a file <{remoteSourceFile}>.");
                                      }
                                      throw new Exception(@$"Failed to download file <{remoteSourceFile}>. {ex.Message}", ex);
                                  }
                              }, cancellationToken);
    }

    /// <summary>
    /// Exists runs synchronously and Task.FromResult only wraps its answer, so the caller's thread
    /// blocks for the server round trip; the token is checked only before that call.
    /// </summary>
    public async Task<bool> IsRemoteFileExists(FileTransferHandlerContext handlerContext, string destinationFile, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            return await Task.FromResult(GetSession(handlerContext)
                                             .Exists(destinationFile));
        }
        catch (Exception) when (cancellationToken.IsCancellationRequested)
        {
            // Any failure raised after the token was cancelled is reported as cancellation instead
            // of its own error.
            throw new OperationCanceledException(cancellationToken);
        }
        catch (Exception ex)
        {
            // A denied permission is answered as "does not exist" rather than thrown, so callers
            // get false for both cases; all other errors propagate unchanged.
            if (ex is SftpPermissionDeniedException)
            {
                return false;
            }

            throw;
        }
    }

    /// <summary>
    /// Supports uploading a file to SFTP server.
    /// </summary>
    /// <param name="handlerContext">The context to use.</param>
    /// <param name="sourceStream">The file stream to upload.</param>
    /// <param name="destinationPath">The destination path to upload the file to (remote location).</param>
    /// <param name="cancellationToken">A cancellation token to check for cancellation requests.</param>
    public async Task UploadFileAsync(FileTransferHandlerContext handlerContext, Stream sourceStream, string destinationPath, CancellationToken cancellationToken,
                                      bool overwriteIfExists)
    {
        // Uses the same begin, wait, optionally cancel, end sequence as DownloadFileAsync, on a
        // thread-pool thread.
        await Task.Run(() =>
                       {
                           cancellationToken.ThrowIfCancellationRequested();
                           try
                           {
                               var client = GetSession(handlerContext);
                               // overwriteIfExists is passed to SSH.NET as its permission to
                               // replace an existing remote file.
                               var uploadAsyncResult = (SftpUploadAsyncResult)client.BeginUploadFile(sourceStream, destinationPath, overwriteIfExists, null, null);

                               // Waits for whichever comes first, upload completion or
                               // cancellation.
                               WaitHandle.WaitAny([uploadAsyncResult.AsyncWaitHandle, cancellationToken.WaitHandle]);

                               if (cancellationToken.IsCancellationRequested)
                               {
                                   // Sets the result's cancel flag; EndUploadFile below then
                                   // finishes the operation and rethrows any transfer error.
                                   uploadAsyncResult.IsUploadCanceled = true;
                               }

                               client.EndUploadFile(uploadAsyncResult);
                               cancellationToken.ThrowIfCancellationRequested();
                           }
                           catch (Exception) when (cancellationToken.IsCancellationRequested)
                           {
                               throw new OperationCanceledException(cancellationToken);
                           }
                           catch (Exception ex)
                           {
                               switch (ex)
                               {
                                   case SftpPathNotFoundException:
                                   {
                                       // A missing path on upload is reported against the first
                                       // part that SplitPath yields for destinationPath, raised as
                                       // ServerFolderNotFoundException.
                                       var parent = NixBasedPathUtil.SplitPath(destinationPath).Item1;
                                       throw new ServerFolderNotFoundException(parent, $@"Folder <{parent}> not found.");
                                   }
                                   case SftpPermissionDeniedException:
                                   {
                                       throw new ServerFileNotFoundException(destinationPath, $@"Permission denied to rename a file <{destinationPath}>.");
                                   }
                                   default:
                                   {
                                       // Other errors are rethrown with their original stack trace
                                       // instead of being wrapped.
                                       throw;
                                   }
                               }
                           }
                       }, cancellationToken);
    }
    /// <summary>
    /// Runs synchronously and returns an already completed task, so failures are thrown from the
    /// call itself rather than through the returned task.
    /// </summary>
    public Task DeleteFileAsync(FileTransferHandlerContext handlerContext, string remoteFilePath, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            SftpClient client = GetSession(handlerContext);
            // Symbolic links are removed through DeleteFileOrSymlink and everything else through
            // DeleteFile; the IsSymbolicLink check is a separate request to the server.
            if (client.IsSymbolicLink(remoteFilePath))
            {
                client.DeleteFileOrSymlink(remoteFilePath);
            }
            else
            {
                client.DeleteFile(remoteFilePath);
            }
            return Task.CompletedTask;
        }
        catch (Exception ex)
        {
            // Unlike the transfer methods, no cancellation filter applies here, so every failure
            // is mapped by its type alone.
            switch (ex)
            {
                case SftpPathNotFoundException:
                {
                    throw new ServerFileNotFoundException(remoteFilePath, $"File <{remoteFilePath}> not found.");
                }

                case SftpPermissionDeniedException:
                {
                    throw new FileTransferException($"File <{remoteFilePath}> cannot be deleted: permission denied.");
                }

                default:
                {
                    throw new Exception($"Failed to remove file <{remoteFilePath}>. {ex.Message}", ex);
                }
            }
        }
    }

    /// <summary>
    /// Renames a remote file or folder using the provided session context.
    /// </summary>
    /// <param name="handlerContext">The handler context.</param>
    /// <param name="oldPath">The path to rename the file from.</param>
    /// <param name="newPath">The path to rename the file to.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    public Task RenameFileAsync(FileTransferHandlerContext handlerContext, string oldPath, string newPath, CancellationToken cancellationToken)
    {
        // Null paths are rejected before the session is touched.
        if (oldPath == null)
        {
            throw new ArgumentNullException(nameof(oldPath));
        }

        if (newPath == null)
        {
            throw new ArgumentNullException(nameof(newPath));
        }

        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            var client = GetSession(handlerContext);
            client.RenameFile(oldPath, newPath);
            // Task.FromResult(0) gives an already completed task that is returned as a plain Task.
            return Task.FromResult(0);
        }
        catch (SftpPathNotFoundException)
        {
            // The specific SSH.NET exceptions are caught before the general one; both are reported
            // against oldPath as ServerFileNotFoundException.
            throw new ServerFileNotFoundException(oldPath, $"File <{oldPath}> not found.");
        }
        catch (SftpPermissionDeniedException)
        {
            throw new ServerFileNotFoundException(oldPath, $"Permission denied to rename a file <{oldPath}>.");
        }
        catch (Exception ex)
        {
            // Any other failure is wrapped with both paths in the message and the original as the
            // inner exception.
            throw new Exception($"Failed to rename file from <{oldPath}> to <{newPath}>. {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Lists files available for a data source.
    /// </summary>
    /// <param name="handlerContext">The context to use.</param>
    public async Task<ListCloudFilesResult> ListFilesAsync(FileTransferHandlerContext handlerContext, BrowseEntityTypes entityTypes, string path,
                                                           CancellationToken cancellationToken, bool listRecursively = false)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // No token is passed to Task.Run here, so the delegate always starts, and cancellation is
        // only checked inside it.
        return await Task.Run(() =>
                              {
                                  try
                                  {
                                      var client = GetSession(handlerContext);
                                      var result = new ListCloudFilesResult { Path = path };

                                      // The cast to SftpListDirectoryAsyncResult is needed by
                                      // EndListDirectory below.
                                      var listDirAsyncResult = client.BeginListDirectory(path, null, null) as SftpListDirectoryAsyncResult;
                                      // Nothing tells the listing to stop on cancellation, so
                                      // EndListDirectory still waits for it to complete before the
                                      // token is checked on the next line.
                                      WaitHandle.WaitAny([listDirAsyncResult.AsyncWaitHandle, cancellationToken.WaitHandle]);
                                      var foundFolders = client.EndListDirectory(listDirAsyncResult);

                                      cancellationToken.ThrowIfCancellationRequested();

                                      // Entries are sorted by Name with the default string
                                      // comparer, which gives the result lists a predictable
                                      // order.
                                      foreach (var item in foundFolders.OrderBy(x => x.Name))
                                      {
                                          // Checked per entry so a cancelled token stops a long
                                          // listing partway.
                                          cancellationToken.ThrowIfCancellationRequested();
                                          if (item.IsDirectory)
                                          {
                                              // Folders are kept only when the Folders flag is
                                              // set, and the "." and ".." entries and empty names
                                              // are skipped. For example, with entityTypes set to
                                              // Folders alone, subfolders are listed and every
                                              // file is dropped.
                                              if ((entityTypes & BrowseEntityTypes.Folders) == BrowseEntityTypes.Folders && item.Name != "." && item.Name != ".." && !string.IsNullOrEmpty(item.Name))
                                              {
                                                  result.Folders.Add(CreateCloudFolderInfo(item));
                                              }
                                          }
                                          else if ((entityTypes & BrowseEntityTypes.Files) == BrowseEntityTypes.Files)
                                          {
                                              // Every entry that is not a directory counts as a
                                              // file when the Files flag is set.
                                              result.Files.Add(CreateCloudFileInfo(item));
                                          }
                                      }
                                      return result;
                                  }
                                  catch (Exception) when (cancellationToken.IsCancellationRequested)
                                  {
                                      throw new OperationCanceledException(cancellationToken);
                                  }
                                  catch (Exception ex)
                                  {
                                      switch (ex)
                                      {
                                          case SftpPathNotFoundException:
                                          {
                                              // A missing listing path is reported as
                                              // ServerFolderNotFoundException for the requested
                                              // path, while a denied permission becomes
                                              // FileTransferException.
                                              throw new ServerFolderNotFoundException(path, $"Folder <{path}> not found.");
                                          }
                                          case SftpPermissionDeniedException:
                                          {
                                              throw new FileTransferException($"Permission denied to rename a file <{path}>.");
                                          }
                                          default:
                                          {
                                              throw;
                                          }
                                      }
                                  }
                              });
    }

    public Task<bool> IsRemoteFolderExists(FileTransferHandlerContext handlerContext, string remoteFolderPath, CancellationToken cancellationToken)
    {
        if (handlerContext == null)
        {
            throw new ArgumentNullException(nameof(handlerContext));
        }

        if (remoteFolderPath == null)
        {
            throw new ArgumentNullException(nameof(remoteFolderPath));
        }

        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            // Exists returns false for a missing path instead of throwing; it is also true for a
            // file, so the attributes are checked to tell a folder from a file.
            var client = GetSession(handlerContext);
            // The && stops the check after Exists returns false, so GetAttributes runs only for a
            // path that exists. A path removed between the two requests can still raise
            // SftpPathNotFoundException, which is mapped below.
            return Task.FromResult(client.Exists(remoteFolderPath) && client.GetAttributes(remoteFolderPath).IsDirectory);
        }
        catch (OperationCanceledException)
        {
            // Cancellation passes through unchanged instead of being wrapped by the general catch
            // at the end.
            throw;
        }
        catch (SftpPathNotFoundException ex)
        {
            throw new ServerFileNotFoundException(remoteFolderPath, $"Folder <{remoteFolderPath}> not found.", ex);
        }
        catch (SftpPermissionDeniedException ex)
        {
            throw new ServerFileNotFoundException(remoteFolderPath, $"Permission denied to rename a file <{remoteFolderPath}>.", ex);
        }
        catch (Exception ex)
        {
            throw new Exception($"Failed to check existence of folder <{remoteFolderPath}>. {ex.Message}", ex);
        }
    }

    public Task CreateFolderAsync(FileTransferHandlerContext handlerContext, string newFolderPath, CancellationToken cancellationToken)
    {
        if (handlerContext == null)
        {
            throw new ArgumentNullException(nameof(handlerContext));
        }

        if (newFolderPath == null)
        {
            throw new ArgumentNullException(nameof(newFolderPath));
        }

        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            var client = GetSession(handlerContext);
            // An SFTP directory creation makes only the last segment of the path, so a missing
            // parent shows up as a path-not-found error.
            client.CreateDirectory(newFolderPath);
            return Task.FromResult(0);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (SftpPathNotFoundException ex)
        {
            // The message names the parent folder from GetParentFolderPath, while the exception
            // itself carries the requested folder path.
            throw new ServerFileNotFoundException(newFolderPath, $"Folder <{NixBasedPathUtil.GetParentFolderPath(newFolderPath)}> not found.", ex);
        }
        catch (SftpPermissionDeniedException ex)
        {
            throw new ServerFileNotFoundException(newFolderPath, $"Permission denied to rename a file <{newFolderPath}>.", ex);
        }
        catch (Exception ex)
        {
            throw new Exception($@"Failed to create folder at <{newFolderPath}>. {ex.Message}", ex);
        }
    }

    public Task RenameFolderAsync(FileTransferHandlerContext handlerContext, string oldPath, string newPath, CancellationToken cancellationToken)
    {
        if (handlerContext == null)
        {
            throw new ArgumentNullException(nameof(handlerContext));
        }

        if (oldPath == null)
        {
            throw new ArgumentNullException(nameof(oldPath));
        }
        if (newPath == null)
        {
            throw new ArgumentNullException(nameof(newPath));
        }

        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            var client = GetSession(handlerContext);
            // Folders are renamed with the same RenameFile call used for files.
            client.RenameFile(oldPath, newPath);
            return Task.FromResult(0);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (SftpPathNotFoundException ex)
        {
            // A missing path is reported with the parent of newPath in the message, while both the
            // not-found and the permission exceptions carry newPath.
            throw new ServerFileNotFoundException(newPath, $"Folder <{NixBasedPathUtil.GetParentFolderPath(newPath)}> not found.", ex);
        }
        catch (SftpPermissionDeniedException ex)
        {
            throw new ServerFileNotFoundException(newPath, $"Permission denied to rename a file <{oldPath}>.", ex);
        }
        catch (Exception ex)
        {
            throw new Exception($"Failed to rename folder <{oldPath}>. {ex.Message}", ex);
        }
    }

    public Task DeleteFolderAsync(FileTransferHandlerContext handlerContext, string remoteFolderPath, CancellationToken cancellationToken)
    {
        if (handlerContext == null)
        {
            throw new ArgumentNullException(nameof(handlerContext));
        }

        if (remoteFolderPath == null)
        {
            throw new ArgumentNullException(nameof(remoteFolderPath));
        }

        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            var client = GetSession(handlerContext);
            // Deletes only the named directory through DeleteDirectory; any failure the server
            // returns other than not-found or permission-denied is wrapped by the last catch.
            client.DeleteDirectory(remoteFolderPath);
            return Task.FromResult(0);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (SftpPathNotFoundException ex)
        {
            // Both missing and denied cases become ServerFolderNotFoundException for the requested
            // folder.
            throw new ServerFolderNotFoundException(remoteFolderPath, $"Folder <{remoteFolderPath}> not found.", ex);
        }
        catch (SftpPermissionDeniedException ex)
        {
            throw new ServerFolderNotFoundException(remoteFolderPath, $"Permission denied to rename a file <{remoteFolderPath}>.", ex);
        }
        catch (Exception ex)
        {
            throw new Exception($"Failed to delete folder <{remoteFolderPath}>. {ex.Message}", ex);
        }
    }

    /// <summary>
    /// FullName serves as both Path and Id, so a file's identity is its full remote path. IsHidden
    /// follows the leading-dot convention, so ".profile" is hidden and "report.csv" is not.
    /// </summary>
    private CloudFileInfo CreateCloudFileInfo(ISftpFile sftpFileItem)
    {
        return new CloudFileInfo
               {
                   Path               = sftpFileItem.FullName,
                   Name               = sftpFileItem.Name,
                   Id                 = sftpFileItem.FullName,
                   LastModified       = sftpFileItem.LastWriteTime,
                   FileSizeBytes      = sftpFileItem.Attributes.Size,
                   IsHidden           = sftpFileItem.Name.StartsWith('.'),
                   Extension          = NixBasedPathUtil.GetFileExtension(sftpFileItem.Name ?? string.Empty),
                   NameWithoutExtension = NixBasedPathUtil.GetFileNameWithoutExtension(
                                              sftpFileItem.Name ?? string.Empty, NixBasedPathUtil.GetFileExtension(sftpFileItem.Name ?? string.Empty))
               };
    }

    /// <summary>
    /// Folders get no size, hidden flag or extension, and their Id is also the full remote path.
    /// </summary>
    private CloudFolderInfo CreateCloudFolderInfo(ISftpFile sftpFileItem)
    {
        return new CloudFolderInfo
               {
                   LastModified = sftpFileItem.LastWriteTime,
                   Path         = sftpFileItem.FullName,
                   Name         = sftpFileItem.Name,
                   Id           = sftpFileItem.FullName
               };
    }

    /// <summary>
    /// Creates and connects to an SFTP session using the provided connector.
    /// </summary>
    private async Task<FileTransferSession> CreateSession(FileTransferCommandContextBase commandContext, CancellationToken cancellationToken)
    {
        // Connection and authentication are done by SftpAuthentificationBroker using the
        // connector's settings.
        return await SftpAuthentificationBroker.Connect(SshDataConnector, cancellationToken);
    }
    /// <summary>
    /// Retrieves an existing or opens a new SFTP session.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    public override async Task<FileTransferSession> GetOrOpenSession(FileTransferCommandContextBase commandContext, CancellationToken cancellationToken)
    {
        // With pooling disabled, each call opens a new connection through CreateSession instead of
        // reusing a pooled one.
        if (SshDataConnector.DisableSessionPool)
        {
            return await CreateSession(commandContext, cancellationToken);
        }

        // The pool is looked up by the connector Id formatted with "D", the connector's
        // AuthVersion and the "SFTP" label, and CreateSession is passed as the factory used to
        // open a session for it.
        return await SessionPool.GetOrOpenSession(_sshDataConnector.Id.ToString("D"), SshDataConnector.AuthVersion, "SFTP", commandContext,
                                                  CreateSession, cancellationToken);
    }

    public override string PrepareRemoteFilePath(string input)
    {
        // Uses the same PreparePath arguments as PrepareRemoteFolderPath, so remote file and
        // folder paths come out in one form.
        return NixBasedPathUtil.PreparePath(input, false, true, false);
    }

    public override string PrepareRemoteFolderPath(string input)
    {
        return NixBasedPathUtil.PreparePath(input, false, true, false);
    }

    public override string PathCombine(string folder, string file)
    {
        // Joins the folder and file with NixBasedPathUtil, matching the Unix-style paths used
        // throughout this handler.
        return NixBasedPathUtil.Combine(folder, file);
    }
}
