using System.Threading;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Microsoft.FSharp.Core;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.Dropbox;
using Morph.Engine;

using ActionResult = Morph.Engine.Types.ActionResult;
using Field = Morph.FSContracts.Field;

internal static partial class DropboxCommandRunner
{
    /// <summary>
    /// Runs the action's one command on the driver and hands its fields to WrapCommandResult.
    /// </summary>
    internal static Ply.Ply<ActionResult> ExecuteCommand(EvaluationContext context, DropboxCommandAction action, CancellationToken cancel, DropboxDriver driver)
    {
        var project = context.Model.Project;
        var parameters = context.Model.Parameters;
        var input = (MetaDataset)action.FirstInput;
        Task<Field[]> task;
        switch (action.CommandType)
        {
            case DropboxCommandType.ListFiles: task = driver.ListFilesAsync(action.CommandListFiles, parameters, cancel); break;
            case DropboxCommandType.DownloadFile: task = driver.DownloadFileAsync(action.CommandDownloadFile, project, parameters, input, cancel); break;
            case DropboxCommandType.DownloadFiles: task = driver.DownloadFilesAsync(action.CommandDownloadFiles, project, parameters, input, cancel); break;
            case DropboxCommandType.DownloadFolder: task = driver.DownloadFolderAsync(action.CommandDownloadFolder, project, parameters, input, cancel); break;
            case DropboxCommandType.UploadFile: task = driver.UploadFileAsync(action.CommandUploadFile, project, parameters, input, cancel); break;
            case DropboxCommandType.UploadFiles: task = driver.UploadFilesAsync(action.CommandUploadFiles, project, parameters, input, cancel); break;
            case DropboxCommandType.UploadFolder: task = driver.UploadFolderAsync(action.CommandUploadFolder, project, parameters, input, cancel); break;
            case DropboxCommandType.DeleteFile: task = driver.DeleteFileAsync(action.CommandDeleteFile, project, parameters, input, cancel); break;
            case DropboxCommandType.DeleteFiles: task = driver.DeleteFilesAsync(action.CommandDeleteFiles, project, input, cancel); break;
            case DropboxCommandType.ListFolders: task = driver.ListFoldersAsync(action.CommandListFolders, parameters, cancel, input); break;
            case DropboxCommandType.CreateFolder: task = driver.CreateFolderAsync(action.CommandCreateFolder, parameters, cancel, input); break;
            case DropboxCommandType.RenameFolder: task = driver.RenameFolderAsync(action.CommandRenameFolder, parameters, cancel, input); break;
            case DropboxCommandType.CopyFolder: task = driver.CopyFolderAsync(action.CommandCopyFolder, parameters, cancel, input); break;
            case DropboxCommandType.DeleteFolder: task = driver.DeleteFolderAsync(action.CommandDeleteFolder, parameters, cancel, input); break;
            default: task = Morph.FSContracts.Helper.systemfail<Task<Field[]>>(StringLookup.LookupString(-1667708810)); break;
        }

        var awaiter = task.GetAwaiter();
        return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<Field[]>, Field[]>(ref awaiter,
            FuncConvert.FromFunc<Ply.Ply<ActionResult>>(() => WrapCommandResult(action, task.Result)));
    }
}
