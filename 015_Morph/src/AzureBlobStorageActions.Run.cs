// The command step and the Invoke bodies of the closures declared in AzureBlobStorageActions.cs.
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Ply;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers.AzureBlobStorage;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;

internal static partial class AzureBlobStorageActions {
  /// <summary>
  /// Runs the action's selected command with the driver and, once it is done, gives the fields it returns (a listing,
  /// or the input passed through).
  /// </summary>
  internal static Ply<ActionResult> RunCommand(EvaluationContext context, AzureBlobStorageCommandAction action, CancellationToken token, AzureBlobStorageDriver driver) {
    Project project = context.Model.Project;
    ParameterCollection parameters = context.Model.Parameters;
    ModelMetaDataset input = action.FirstInput;
    Task<Field[]> task = action.CommandType switch {
      AzureBlobStorageCommandType.ListFiles => driver.ListFilesAsync(action.CommandListFiles, parameters, token, input),
      AzureBlobStorageCommandType.DownloadFile => driver.DownloadFileAsync(action.CommandDownloadFile, project, parameters, input, token),
      AzureBlobStorageCommandType.DownloadFiles => driver.DownloadFilesAsync(action.CommandDownloadFiles, project, parameters, input, token),
      AzureBlobStorageCommandType.DownloadFolder => driver.DownloadFolderAsync(action.CommandDownloadFolder, project, parameters, input, token),
      AzureBlobStorageCommandType.UploadFile => driver.UploadFileAsync(action.CommandUploadFile, project, parameters, input, token),
      AzureBlobStorageCommandType.UploadFiles => driver.UploadFilesAsync(action.CommandUploadFiles, project, parameters, input, token),
      AzureBlobStorageCommandType.UploadFolder => driver.UploadFolderAsync(action.CommandUploadFolder, project, parameters, input, token),
      AzureBlobStorageCommandType.DeleteFile => driver.DeleteFileAsync(action.CommandDeleteFile, project, parameters, input, token),
      AzureBlobStorageCommandType.DeleteFiles => driver.DeleteFilesAsync(action.CommandDeleteFiles, project, input, token),
      AzureBlobStorageCommandType.ListFolders => driver.ListFoldersAsync(action.CommandListFolders, parameters, token, input),
      AzureBlobStorageCommandType.CreateFolder => driver.CreateFolderAsync(action.CommandCreateFolder, parameters, token, input),
      AzureBlobStorageCommandType.CopyFolder => driver.CopyFolderAsync(action.CommandCopyFolder, parameters, token, input),
      AzureBlobStorageCommandType.DeleteFolder => driver.DeleteFolderAsync(action.CommandDeleteFolder, parameters, token, input),
      _ => throw new UnsupportedEnumValueException(action.CommandType) };
    TaskAwaiter<Field[]> awaiter = task.GetAwaiter();
    return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<Field[]>, Field[]>(ref awaiter, new AzureBlobStorageFieldsContinuation(action, awaiter));
  }

  partial class AzureBlobStorageDriverDisposer {
    /// <summary>The finally part of the driver's use block.</summary>
    public override Unit Invoke(Unit unit) {
      this.Driver.Dispose();
      return null;
    }
  }

  partial class AzureBlobStorageFieldsContinuation {
    public override Ply<ActionResult> Invoke(Unit unit) {
      return ResolveCommandFields(this.Action, this.Awaiter.GetResult());
    }
  }
}
