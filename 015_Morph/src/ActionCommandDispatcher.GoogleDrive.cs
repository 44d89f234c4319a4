using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.GoogleApi.Drive;
using Morph.Engine;
using Morph.FSContracts;

internal static partial class ActionCommandDispatcher
{
	#region Google Drive

	/// <summary>
	/// Runs one non-listing Drive command. The multi-file commands read file names from a column of
	/// the given dataset, and that column is first registered with InvolvedInputField so the input
	/// field counts as used.
	/// </summary>
	internal static FSharpAsync<Unit> GoogleDriveCommandAsync(EvaluationContext context, GoogleDriveCommandAction action, GoogleDriveCommandDriver driver, Dataset dataset, GoogleDriveCommandType commandType)
	{
		Task task;
		switch (commandType)
		{
			case GoogleDriveCommandType.DownloadFile:
				task = driver.DownloadFileAsync(action.CommandDownloadFile, context.Model.Project, context.Model.Parameters, context.CancellationToken, action.FirstInput);
				break;
			case GoogleDriveCommandType.DownloadFiles:
				// Register the list column before the driver reads the dataset rows.
				action.InvolvedInputField(action.CommandDownloadFiles.FileListColumnName);
				task = driver.DownloadFilesAsync(action.CommandDownloadFiles, context.Model.Project, context.Model.Parameters, dataset, context.CancellationToken, action.FirstInput);
				break;
			case GoogleDriveCommandType.DownloadFolder:
				task = driver.DownloadFolderAsync(action.CommandDownloadFolder, context.Model.Project, context.Model.Parameters, action.FirstInput, context.CancellationToken);
				break;
			case GoogleDriveCommandType.UploadFile:
				task = driver.UploadFileAsync(action.CommandUploadFile, context.Model.Project, context.Model.Parameters, context.CancellationToken, action.FirstInput);
				break;
			case GoogleDriveCommandType.UploadFiles:
				action.InvolvedInputField(action.CommandUploadFiles.FileListColumnName);
				task = driver.UploadFilesAsync(action.CommandUploadFiles, context.Model.Project, context.Model.Parameters, dataset, context.CancellationToken, action.FirstInput);
				break;
			case GoogleDriveCommandType.UploadFolder:
				task = driver.UploadFolderAsync(action.CommandUploadFolder, context.Model.Project, context.Model.Parameters, action.FirstInput, context.CancellationToken);
				break;
			case GoogleDriveCommandType.DeleteFile:
				task = driver.DeleteFileAsync(action.CommandDeleteFile, context.Model.Project, context.Model.Parameters, context.CancellationToken, action.FirstInput);
				break;
			case GoogleDriveCommandType.DeleteFiles:
				action.InvolvedInputField(action.CommandDeleteFiles.FileListColumnName);
				task = driver.DeleteFilesAsync(action.CommandDeleteFiles, context.Model.Project, dataset, context.CancellationToken);
				break;
			case GoogleDriveCommandType.CreateFolder:
				task = driver.CreateFolderAsync(action.CommandCreateFolder, context.Model.Parameters, context.CancellationToken, action.FirstInput);
				break;
			case GoogleDriveCommandType.RenameFolder:
				task = driver.RenameFolderAsync(action.CommandRenameFolder, context.Model.Parameters, context.CancellationToken, action.FirstInput);
				break;
			case GoogleDriveCommandType.CopyFolder:
				task = driver.CopyFolderAsync(action.CommandCopyFolder, context.Model.Parameters, context.CancellationToken, action.FirstInput);
				break;
			case GoogleDriveCommandType.DeleteFolder:
				task = driver.DeleteFolderAsync(action.CommandDeleteFolder, context.Model.Parameters, context.CancellationToken, action.FirstInput);
				break;
			default:
				task = Helper.systemfail<Task>(StringLookup.LookupString(-1667708810));
				break;
		}

		return Microsoft.FSharp.Control.FSharpAsync.AwaitTask(task);
	}

	internal static FSharpAsync<Field[]> GoogleDriveListAsync(EvaluationContext context, GoogleDriveCommandAction action, GoogleDriveCommandDriver driver, GoogleDriveCommandType commandType)
	{
		Task<Field[]> task;
		switch (commandType)
		{
			case GoogleDriveCommandType.ListFiles:
				task = driver.ListFilesAsync(action.CommandListFiles, context.Model.Parameters, context.CancellationToken, action.FirstInput);
				break;
			case GoogleDriveCommandType.ListFolders:
				task = driver.ListFoldersAsync(action.CommandListFolders, context.Model.Parameters, context.CancellationToken, action.FirstInput);
				break;
			default:
				task = Helper.systemfail<Task<Field[]>>(StringLookup.LookupString(-1667708810));
				break;
		}

		return Microsoft.FSharp.Control.FSharpAsync.AwaitTask(task);
	}

	/// <summary>
	/// Upload and delete commands need full access on the connector. EnsureFullAccess is called
	/// before any driver call, so a connector without that access can stop here before anything
	/// remote changes.
	/// </summary>
	internal static Field[] RunGoogleDriveCommand(EvaluationContext context, GoogleDriveCommandAction action)
	{
		var dataConnector = context.RequireConnector<GoogleDriveDataConnector>(action);
		var driver = new GoogleDriveCommandDriver(dataConnector, context.RunSessionConfig.FileSessionPool);
		var properties = action.Properties;
		// Item1 of the properties is the dataset handed to the multi-file commands; single-item
		// and folder commands ignore it.
		var item = properties.Item1;
		var actions = new[]
		{
			GoogleDriveCommandType.ListFiles,
			GoogleDriveCommandType.ListFolders
		};
		switch (action.CommandType)
		{
			case GoogleDriveCommandType.UploadFile:
			case GoogleDriveCommandType.UploadFiles:
			case GoogleDriveCommandType.DeleteFile:
			case GoogleDriveCommandType.DeleteFiles:
				dataConnector.EnsureFullAccess();
				break;
		}

		var commandType = action.CommandType;
		// Same listing and pass-through split as the other services. Only Files and Folders
		// listings return new columns.
		var calcValue = actions.Contains(commandType);
		if (calcValue)
		{
			var fsharpAsync = GoogleDriveListAsync(context, action, driver, action.CommandType);
			var array = Microsoft.FSharp.Control.FSharpAsync.RunSynchronously(fsharpAsync, FSharpOption<int>.Some(-1), FSharpOption<CancellationToken>.Some(context.CancellationToken));
			var array2 = new Field[array.Length];
			for (var i = 0; i < array2.Length; i++)
			{
				var field = array[i];
				array2[i] = action.NewField(field.Name, field.Column, null, null, null);
			}

			return array2;
		}

		var fsharpAsync2 = GoogleDriveCommandAsync(context, action, driver, item, action.CommandType);
		Microsoft.FSharp.Control.FSharpAsync.RunSynchronously(fsharpAsync2, FSharpOption<int>.Some(-1), FSharpOption<CancellationToken>.Some(context.CancellationToken));
		return action.FirstInput.Dataset.Fields;
	}

	#endregion
}
