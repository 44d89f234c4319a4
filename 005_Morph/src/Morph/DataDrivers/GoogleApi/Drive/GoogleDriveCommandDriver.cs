/*
 * Runs Google Drive file and folder commands by turning each command object and its runtime
 * parameters into one call on a GoogleDriveFileTransferClient. Every public method follows the
 * same path: check required arguments, create a client from the stored connector and session pool,
 * resolve the command's path fields against the parameters and optional metadata, build a transfer
 * context from the connector's shared-drive settings, and await the client operation. The list
 * methods also convert the returned cloud entries into Field arrays shaped by the command's
 * columns. The driver keeps only the two readonly fields, so calls do not depend on each other or
 * on any call order.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.Service;
using Morph.DataDrivers.FileTransfer.SessionPool;
using Morph.DataDrivers.Util;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;

namespace Morph.DataDrivers.GoogleApi.Drive;

/// <summary>
/// Each operation opens its own client, so one instance can serve many commands; results and
/// options such as exists or not-found handling are passed straight through to the client.
/// </summary>
public class GoogleDriveCommandDriver : IDisposable
{
    /// <summary>
    /// Supplies the shared-drive flag and drive name for every context, and is handed to each
    /// client factory call.
    /// </summary>
    private readonly GoogleDriveDataConnector _dataConnector;
    /// <summary>
    /// Passed unchanged to each client factory call; unlike the connector it is not null-checked
    /// here.
    /// </summary>
    private readonly IFileSessionPool _fileSessionPool;

    public GoogleDriveCommandDriver(GoogleDriveDataConnector dataConnector, IFileSessionPool fileSessionPool)
    {
        // The single string argument becomes the exception's parameter name, not its message.
        _dataConnector = dataConnector ?? throw new ArgumentNullException($"dataConnector");
        _fileSessionPool = fileSessionPool;
    }

    /// <summary>
    /// The context is built only from connector settings; the command argument is not read, so
    /// every command on one driver targets the same drive choice.
    /// </summary>
    private FileTransfer.Models.GoogleDriveFileTransferCommandContext CreateCommandContext(GoogleDriveCommandBase command)
    {
        return new FileTransfer.Models.GoogleDriveFileTransferCommandContext(_dataConnector.UseSharedDrive, _dataConnector.SharedDriveName);
    }

    /// <summary>
    /// A null name throws ArgumentNullException and a name containing the Drive path separator
    /// throws a plain Exception; an empty string passes both checks.
    /// </summary>
    public static void ValidateNewFolderName(string folderName)
    {
        if (folderName == null)
        {
            throw new ArgumentNullException(nameof(folderName), "New folder name should not be null");
        }
        if (folderName.Contains(GoogleDrivePathUtil.PathSeparator))
        {
            throw new Exception($"New folder name should not contain {GoogleDrivePathUtil.PathSeparator} path separator. Use rename file command script to revoke file.");
        }
    }

    /// <summary>
    /// Requires command and parameters; metaDataset may be null and is only forwarded to path
    /// resolution.
    /// </summary>
    public async Task<Field[]> ListFilesAsync(GoogleDriveCommandListFiles command, ParameterCollection parameters,
        CancellationToken cancellationToken, MetaDataset metaDataset = null)
    {
        if (command == null)
        {
            throw new ArgumentNullException($"command");
        }
        if (parameters == null)
        {
            throw new ArgumentNullException($"parameters");
        }
        // A fresh client is created per call and not kept after the method returns.
        var client = await GoogleDriveFileTransferClient.Create(_dataConnector, _fileSessionPool, cancellationToken);
        var remoteFolderPath = command.RemoteFolderPath.GetTextValue(parameters, metaDataset);
        var cloudFileList = await client.ListFilesAsync(CreateCommandContext(command), remoteFolderPath, cancellationToken);
        // The cancellation token is passed into the conversion, and command.Columns decides which
        // fields each returned row carries.
        return CloudFilesHelper.ConvertCloudFilesListToFiledSet(cloudFileList, command.Columns, cancellationToken);
    }

    /// <summary>
    /// The remote path is read as plain text, while the local folder is resolved to an absolute
    /// path against the project, which is why project is required.
    /// </summary>
    public async Task DownloadFileAsync(GoogleDriveCommandDownloadFile command, Project project, ParameterCollection parameters, CancellationToken cancellationToken, MetaDataset metaDataset = null)
    {
        if (command == null)
        {
            throw new ArgumentNullException($"command");
        }
        if (project == null)
        {
            throw new ArgumentNullException($"project");
        }
        if (parameters == null)
        {
            throw new ArgumentNullException($"parameters");
        }
        var client = await GoogleDriveFileTransferClient.Create(_dataConnector, _fileSessionPool, cancellationToken);
        var remoteFilePath = command.RemoteFilePath.GetTextValue(parameters, metaDataset);
        var localFolderPath = command.LocalFolderPath.GetAbsolutePathValue(project, parameters, metaDataset);
        // command.FileExistsOption is forwarded to decide what happens when the file already
        // exists in the local folder.
        await client.DownloadFileAsync(CreateCommandContext(command), remoteFilePath, localFolderPath, command.FileExistsOption, cancellationToken);
    }

    /// <summary>
    /// Unlike the download, parameters is not null-checked here and goes to the path resolvers as
    /// is.
    /// </summary>
    public async Task UploadFileAsync(GoogleDriveCommandUploadFile command, Project project, ParameterCollection parameters, CancellationToken cancellationToken, MetaDataset metaDataset = null)
    {
        if (command == null)
        {
            throw new ArgumentNullException($"command");
        }
        if (project == null)
        {
            throw new ArgumentNullException($"project");
        }
        var client = await GoogleDriveFileTransferClient.Create(_dataConnector, _fileSessionPool, cancellationToken);
        var remoteFolderPath = command.RemoteFolderPath.GetTextValue(parameters, metaDataset);
        var localFilePath = command.LocalFilePath.GetAbsolutePathValue(project, parameters, metaDataset);
        // The local absolute path comes before the remote folder in this call, the reverse of the
        // download's argument order.
        await client.UploadFileAsync(CreateCommandContext(command), localFilePath, remoteFolderPath, command.FileExistsOption, false, cancellationToken);
    }

    /// <summary>
    /// Only the remote path is resolved; command.FileNotFoundOption is forwarded to choose how a
    /// missing file is handled.
    /// </summary>
    public async Task DeleteFileAsync(GoogleDriveCommandDeleteFile command, Project project, ParameterCollection parameters, CancellationToken cancellationToken, MetaDataset metaDataset = null)
    {
        if (command == null)
        {
            throw new ArgumentNullException($"command");
        }
        if (project == null)
        {
            throw new ArgumentNullException($"project");
        }
        var client = await GoogleDriveFileTransferClient.Create(_dataConnector, _fileSessionPool, cancellationToken);
        var remoteFilePath = command.RemoteFilePath.GetTextValue(parameters, metaDataset);
        await client.DeleteFileAsync(CreateCommandContext(command), remoteFilePath, command.FileNotFoundOption, cancellationToken);
    }

    /// <summary>
    /// Remote paths come from the dataset column named by command.FileListColumnName rather than
    /// from the parameters.
    /// </summary>
    public async Task DownloadFilesAsync(GoogleDriveCommandDownloadFiles command, Project project, ParameterCollection parameters, Dataset dataset, CancellationToken cancellationToken, MetaDataset metaDataset = null)
    {
        if (command == null)
        {
            throw new ArgumentNullException($"command");
        }
        if (project == null)
        {
            throw new ArgumentNullException($"project");
        }
        if (dataset == null)
        {
            throw new ArgumentNullException($"dataset");
        }
        var client = await GoogleDriveFileTransferClient.Create(_dataConnector, _fileSessionPool, cancellationToken);
        var localFolderPath = command.LocalFolderPath.GetAbsolutePathValue(project, parameters, metaDataset);
        var remoteFilePaths = FileListUtil.GetUniqueFilePathsFromDataset(dataset, command.FileListColumnName);
        // No file-exists option is passed for the batch download, unlike the single-file download.
        await client.DownloadListOfFilesAsync(CreateCommandContext(command), remoteFilePaths, localFolderPath, cancellationToken);
    }

    public async Task UploadFilesAsync(GoogleDriveCommandUploadFiles command, Project project, ParameterCollection parameters, Dataset dataset, CancellationToken cancellationToken, MetaDataset metaDataset = null)
    {
        if (command == null)
        {
            throw new ArgumentNullException($"command");
        }
        if (project == null)
        {
            throw new ArgumentNullException($"project");
        }
        if (dataset == null)
        {
            throw new ArgumentNullException($"dataset");
        }
        var client = await GoogleDriveFileTransferClient.Create(_dataConnector, _fileSessionPool, cancellationToken);
        // Local paths from the dataset column are resolved to absolute paths against the project
        // before upload.
        var localFilePaths = FileListUtil.GetUniqueAbsoluteFilePathsFromDataset(dataset, command.FileListColumnName, project);
        var remoteFolderPath = command.RemoteFolderPath.GetTextValue(parameters, metaDataset);
        await client.UploadListOfFilesAsync(CreateCommandContext(command), localFilePaths, remoteFolderPath, false,
            cancellationToken);
    }

    /// <summary>
    /// Takes no parameters or metadata: every input path comes from the dataset column, and null
    /// checks use literal parameter names.
    /// </summary>
    public async Task DeleteFilesAsync(GoogleDriveCommandDeleteFiles command, Project project, Dataset dataset, CancellationToken cancellationToken)
    {
        if (command == null)
        {
            throw new ArgumentNullException("command");
        }
        if (project == null)
        {
            throw new ArgumentNullException("project");
        }
        if (dataset == null)
        {
            throw new ArgumentNullException("dataset");
        }
        var client = await GoogleDriveFileTransferClient.Create(_dataConnector, _fileSessionPool, cancellationToken);
        var remoteFilePaths = FileListUtil.GetUniqueFilePathsFromDataset(dataset, command.FileListColumnName);
        // command.FileNotFoundOption is applied to the whole list of remote paths.
        await client.DeleteListOfFiles(CreateCommandContext(command), remoteFilePaths, command.FileNotFoundOption, cancellationToken);
    }

    #region Folders

    /// <summary>
    /// Mirrors ListFilesAsync but asks the client for folders and uses the folder converter for the
    /// Field array.
    /// </summary>
    public async Task<Field[]> ListFoldersAsync(GoogleDriveCommandListFolders command, ParameterCollection parameters,
        CancellationToken cancellationToken, MetaDataset metaDataset = null)
    {
        if (command == null)
        {
            throw new ArgumentNullException($"command");
        }
        if (parameters == null)
        {
            throw new ArgumentNullException($"parameters");
        }
        var client = await GoogleDriveFileTransferClient.Create(_dataConnector, _fileSessionPool, cancellationToken);
        var remoteFolderPath = command.RemoteFolderPath.GetTextValue(parameters, metaDataset);
        var cloudFileList = await client.ListFoldersAsync(CreateCommandContext(command), remoteFolderPath, cancellationToken);
        return CloudFilesHelper.ConvertCloudFoldersListToFiledSet(cloudFileList, command.Columns, cancellationToken);
    }

    /// <summary>
    /// Builds the new folder path from a parent path and a single name, both resolved from the
    /// parameters.
    /// </summary>
    public async Task CreateFolderAsync(GoogleDriveCommandCreateFolder command, ParameterCollection parameters, CancellationToken cancellationToken, MetaDataset metaDataset = null)
    {
        if (command == null)
        {
            throw new ArgumentNullException($"command");
        }
        var client = await GoogleDriveFileTransferClient.Create(_dataConnector, _fileSessionPool, cancellationToken);
        var parentFolderPath = command.ParentFolderPath.GetTextValue(parameters, metaDataset);
        var folderName = command.FolderName.GetTextValue(parameters, metaDataset);
        // The name is checked before it is combined, so the name cannot add extra path levels of
        // its own beneath the parent.
        ValidateNewFolderName(folderName);
        var folderPath = GoogleDrivePathUtil.Combine(parentFolderPath, folderName);
        await client.CreateFolderAsync(CreateCommandContext(command), folderPath, command.FolderExistsOption, cancellationToken);
    }

    public async Task RenameFolderAsync(GoogleDriveCommandRenameFolder command,
        ParameterCollection parameters, CancellationToken cancellationToken, MetaDataset metaDataset = null)
    {
        if (command == null)
        {
            throw new ArgumentNullException($"command");
        }
        var client = await GoogleDriveFileTransferClient.Create(_dataConnector, _fileSessionPool, cancellationToken);
        var folderPath = command.FolderPath.GetTextValue(parameters, metaDataset);
        var newName = command.NewName.GetTextValue(parameters, metaDataset);
        ValidateNewFolderName(newName);
        // The new path keeps the old folder's parent and swaps only the last segment; for a folder
        // path whose parent is P, renaming to N targets the combination of P and N, so a rename
        // never moves the folder.
        var newPath = GoogleDrivePathUtil.Combine(NixBasedPathUtil.GetParentFolderPath(folderPath), newName);
        // Both the not-found option for the source and the exists option for the target are
        // forwarded to the client.
        await client.RenameFolderAsync(CreateCommandContext(command), folderPath, newPath, command.FolderNotFoundOption, command.FolderExistsOption, cancellationToken);
    }

    /// <summary>
    /// The destination path is used as given, with no name validation, and
    /// command.CopyFolderExistsOption decides how an existing destination is handled.
    /// </summary>
    public async Task CopyFolderAsync(GoogleDriveCommandCopyFolder command, ParameterCollection parameters, CancellationToken cancellationToken, MetaDataset metaDataset = null)
    {
        if (command == null)
        {
            throw new ArgumentNullException($"command");
        }
        var client = await GoogleDriveFileTransferClient.Create(_dataConnector, _fileSessionPool, cancellationToken);
        var folderPath = command.FolderPath.GetTextValue(parameters, metaDataset);
        var destinationFolderPath = command.DestinationPath.GetTextValue(parameters, metaDataset);
        await client.CopyFolderAsync(CreateCommandContext(command), folderPath, destinationFolderPath, command.CopyFolderExistsOption, cancellationToken);
    }

    /// <summary>
    /// Only the folder path is resolved; command.FolderNotFoundOption governs a missing folder.
    /// </summary>
    public async Task DeleteFolderAsync(GoogleDriveCommandDeleteFolder command,
        ParameterCollection parameters, CancellationToken cancellationToken, MetaDataset metaDataset = null)
    {
        if (command == null)
        {
            throw new ArgumentNullException($"command");
        }
        var client = await GoogleDriveFileTransferClient.Create(_dataConnector, _fileSessionPool, cancellationToken);
        var folderPath = command.FolderPath.GetTextValue(parameters, metaDataset);
        await client.DeleteFolderAsync(CreateCommandContext(command), folderPath, command.FolderNotFoundOption, cancellationToken);
    }

    /// <summary>
    /// The metadata argument here is named input and is required by position rather than optional.
    /// </summary>
    public async Task DownloadFolderAsync(GoogleDriveCommandDownloadFolder command, Project project, ParameterCollection parameters, MetaDataset input, CancellationToken cancellationToken)
    {
        if (command == null)
        {
            throw new ArgumentNullException(nameof(command));
        }
        if (project == null)
        {
            throw new ArgumentNullException(nameof(project));
        }
        var client = await GoogleDriveFileTransferClient.Create(_dataConnector, _fileSessionPool, cancellationToken);
        var localFolderPath = command.LocalFolderPath.GetAbsolutePathValue(project, parameters, input);
        var remoteFolderPath = command.RemoteFolderPath.GetTextValue(parameters, input);
        // The local folder is passed before the remote folder, and
        // command.DownloadFolderExistsOption decides how an existing local folder is treated.
        await client.DownloadFolderAsync(CreateCommandContext(command), localFolderPath, remoteFolderPath, command.DownloadFolderExistsOption, cancellationToken);
    }

    /// <summary>
    /// No arguments are checked here; a null command surfaces as a NullReferenceException only
    /// after the client has been created.
    /// </summary>
    public async Task UploadFolderAsync(GoogleDriveCommandUploadFolder command, Project project, ParameterCollection parameters, MetaDataset input, CancellationToken cancellationToken)
    {
        var client = await GoogleDriveFileTransferClient.Create(_dataConnector, _fileSessionPool, cancellationToken);
        var localFolderPath = command.LocalFolderPath.GetAbsolutePathValue(project, parameters, input);
        var remoteFolderPath = command.RemoteFolderPath.GetTextValue(parameters, input);
        await client.UploadFolderAsync(CreateCommandContext(command), localFolderPath, remoteFolderPath, command.UploadFolderExistsOption, cancellationToken);
    }

    #endregion


    /// <summary>
    /// Nothing is released because the driver holds no client between calls.
    /// </summary>
    public void Dispose()
    {
    }
}
