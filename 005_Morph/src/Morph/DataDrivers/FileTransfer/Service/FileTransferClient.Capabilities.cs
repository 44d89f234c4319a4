using Morph.CSContracts;
using Morph.CSContracts.Capabilities;
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Service;

public abstract partial class FileTransferClient
{
    /// <summary>
    /// Lists what this client can do with the current handler; the set is built each call and never
    /// cached.
    /// </summary>
    public virtual Task<ISet<FileManagerCapability>> GetCapabilities(FileTransferCommandContextBase commandContext, CancellationToken cancellationToken)
    {
        var result = new HashSet<FileManagerCapability>();

        // Always included, whatever the handler supports.
        result.Add(FileManagerCapability.CanNavigateDirectoryStructure);

        if (_handler.TryResolveFeature<ICanUploadFileAsync>(out var _))
        {
            result.Add(FileManagerCapability.UploadFile);
        }

        if (_handler.TryResolveFeature<ICanDownloadFileAsync>(out var _))
        {
            result.Add(FileManagerCapability.DownloadFile);
        }

        if (_handler.TryResolveFeature<ICanUploadFileStreamAsync>(out var _))
        {
            // Stream upload also implies plain upload, since the upload fallback goes through it.
            // The set ignores duplicates.
            result.Add(FileManagerCapability.UploadFile);
            result.Add(FileManagerCapability.UploadFileViaStream);
        }

        if (_handler.TryResolveFeature<ICanDownloadFileStreamAsync>(out var _))
        {
            // Stream download also implies plain download, since the download fallback goes
            // through it.
            result.Add(FileManagerCapability.DownloadFile);
            result.Add(FileManagerCapability.DownloadFilesViaStream);
        }

        if (_handler.TryResolveFeature<ICanListFilesAsync>(out var _))
        {
            result.Add(FileManagerCapability.ListFiles);
            // Both listing capabilities come from the same feature, matching ListFilesAsync and
            // ListFilesAndFoldersAsync.
            result.Add(FileManagerCapability.ListFilesAndFolders);
        }

        if (_handler.TryResolveFeature<ICanDeleteFileAsync>(out var _))
        {
            result.Add(FileManagerCapability.DeleteFile);
        }

        if (_handler.TryResolveFeature<ICanCreateFolder>(out var _))
        {
            result.Add(FileManagerCapability.CreateFolder);
        }

        if (_handler.TryResolveFeature<ICanDeleteFolder>(out var _))
        {
            result.Add(FileManagerCapability.DeleteFolder);
        }

        if (_handler.TryResolveFeature<ICanRenameFolder>(out var _))
        {
            result.Add(FileManagerCapability.RenameFolder);
        }

        if (_handler.TryResolveFeature<ICanRenameFileAsync>(out var _))
        {
            result.Add(FileManagerCapability.RenameFile);
        }

        if (_handler.TryResolveFeature<ICanCheckIsRemoteFolderExists>(out var _))
        {
            result.Add(FileManagerCapability.CheckIsRemoteFolderExists);
        }

        if (_handler.TryResolveFeature<ICanCheckIsRemoteFileExists>(out var _))
        {
            result.Add(FileManagerCapability.CheckIsRemoteFileExists);
        }

        // A handler that can copy files is reported as able to copy matching folders.
        if (_handler.TryResolveFeature<ICanCopyFile>(out var _))
        {
            result.Add(FileManagerCapability.CopyFolderMatching);
        }

        return Task.FromResult<ISet<FileManagerCapability>>(result);
    }
}
