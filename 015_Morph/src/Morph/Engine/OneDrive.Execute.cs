using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.OneDrive;
using Morph.Engine.Types;
using Morph.FSContracts;

namespace Morph.Engine
{
	static partial class OneDrive
	{
		/// <summary>
		/// Runs the action's one command on the driver (ExecuteCommandClosure calls it inside the try of RunCommandClosure); the
		/// awaited fields go through FieldsAwaitState to dvh(action, fields).
		/// </summary>
		internal static Ply.Ply<ActionResult> dvh(EvaluationContext context, OneDriveCommandAction action, CancellationToken token, OneDriveDriver driver)
		{
			var project = context.Model.Project;
			var parameters = context.Model.Parameters;
			var input = (MetaDataset)action.FirstInput;
			Task<Field[]> task;
			switch (action.CommandType)
			{
				case OneDriveCommandType.ListFiles: task = driver.ListFilesAsync(action.CommandListFiles, parameters, input, token); break;
				case OneDriveCommandType.ListFolders: task = driver.ListFoldersAsync(action.CommandListFolders, parameters, token, input); break;
				case OneDriveCommandType.DownloadFile: task = driver.DownloadFileAsync(action.CommandDownloadFile, project, parameters, input, token); break;
				case OneDriveCommandType.DownloadFiles: task = driver.DownloadFilesAsync(action.CommandDownloadFiles, project, parameters, input, token); break;
				case OneDriveCommandType.DownloadFolder: task = driver.DownloadFolderAsync(action.CommandDownloadFolder, project, parameters, input, token); break;
				case OneDriveCommandType.UploadFile: task = driver.UploadFileAsync(action.CommandUploadFile, project, parameters, input, token); break;
				case OneDriveCommandType.UploadFiles: task = driver.UploadFilesAsync(action.CommandUploadFiles, project, parameters, input, token); break;
				case OneDriveCommandType.UploadFolder: task = driver.UploadFolderAsync(action.CommandUploadFolder, project, parameters, input, token); break;
				case OneDriveCommandType.DeleteFile: task = driver.DeleteFileAsync(action.CommandDeleteFile, project, parameters, input, token); break;
				case OneDriveCommandType.DeleteFiles: task = driver.DeleteFilesAsync(action.CommandDeleteFiles, project, input, token); break;
				case OneDriveCommandType.CreateFolder: task = driver.CreateFolderAsync(action.CommandCreateFolder, parameters, token, input); break;
				case OneDriveCommandType.RenameFolder: task = driver.RenameFolderAsync(action.CommandRenameFolder, parameters, token, input); break;
				case OneDriveCommandType.CopyFolder: task = driver.CopyFolderAsync(action.CommandCopyFolder, parameters, token, input); break;
				case OneDriveCommandType.DeleteFolder: task = driver.DeleteFolderAsync(action.CommandDeleteFolder, parameters, token, input); break;
				default: task = Helper.systemfail<Task<Field[]>>(StringLookup.LookupString(-1667708810)); break;
			}

			var awaiter = task.GetAwaiter();
			return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<Field[]>, Field[]>(ref awaiter, new FieldsAwaitState(action, awaiter));
		}

		internal sealed partial class DriverDisposer
		{
			public override Unit Invoke(Unit u)
			{
				disposable.Dispose();
				return null;
			}
		}

		internal sealed partial class FieldsAwaitState
		{
			public override Ply.Ply<ActionResult> Invoke(Unit u)
			{
				return dvh(action, awt.GetResult());
			}
		}
	}
}
