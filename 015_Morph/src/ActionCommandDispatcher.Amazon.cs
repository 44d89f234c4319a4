using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.AmazonServices;
using Morph.Engine;
using Morph.FSContracts;

internal static partial class ActionCommandDispatcher
{
	#region Amazon

	/// <summary>
	/// The S3-compatible connector is resolved from the command's own connector definition, using
	/// the connector collection, the configured connectors and the module parameters. It is not
	/// fetched with RequireConnector like the other services.
	/// </summary>
	internal static Field[] RunAmazonCommand(EvaluationContext context, AmazonCommandAction action)
	{
		var collection = context.RunSessionConfig.SharedConnectorSet;
		var s3DataConnector = action.Command.DataConnectorDefinition.GetDataConnector<AmazonS3CompatibleDataConnector>(collection, context.Model.Project.DataConnectors, action.Module.Parameters);
		var driver = new AmazonCommandDriver(s3DataConnector, context.RunSessionConfig.FileSessionPool);
		var actions = new[]
		{
			AmazonCommandType.ListFiles,
			AmazonCommandType.ListFolders
		};
		var commandType = action.CommandType;
		var calcValue = actions.Contains(commandType);
		if (calcValue)
		{
			var fsharpAsync = AmazonListAsync(context, action, driver, action.CommandType);
			var array = Microsoft.FSharp.Control.FSharpAsync.RunSynchronously(fsharpAsync, FSharpOption<int>.Some(-1), FSharpOption<CancellationToken>.Some(context.CancellationToken));
			var array2 = new Field[array.Length];
			for (var i = 0; i < array2.Length; i++)
			{
				var field = array[i];
				array2[i] = action.NewField(field.Name, field.Column, null, null, null);
			}

			return array2;
		}

		// Non-listing commands return nothing; the input fields pass through after completion.
		var task = AmazonCommandAsync(context, action, driver, action.CommandType);

		Microsoft.FSharp.Control.FSharpAsync.RunSynchronously(task, FSharpOption<int>.Some(-1), FSharpOption<CancellationToken>.Some(context.CancellationToken));
		return action.FirstInput.Dataset.Fields;
	}

	/// <summary>
	/// Starts one non-listing S3 command; unknown types reach the shared default arm.
	/// </summary>
	internal static FSharpAsync<Unit> AmazonCommandAsync(EvaluationContext context, AmazonCommandAction action, AmazonCommandDriver driver, AmazonCommandType commandType)
	{
		Task task;
		switch (commandType)
		{
			case AmazonCommandType.DownloadFile:
				task = driver.DownloadFileAsync(action.CommandDownloadFile, context.Model.Project, context.CancellationToken);
				break;
			case AmazonCommandType.DownloadFolder:
				task = driver.DownloadFolderAsync(action.CommandDownloadFolder, context.Model.Project, context.CancellationToken);
				break;
			case AmazonCommandType.UploadFile:
				task = driver.UploadFileAsync(action.CommandUploadFile, context.Model.Project, context.CancellationToken);
				break;
			case AmazonCommandType.UploadFolder:
				task = driver.UploadFolderAsync(action.CommandUploadFolder, context.Model.Project, context.CancellationToken);
				break;
			case AmazonCommandType.DeleteFile:
				task = driver.DeleteFileAsync(action.CommandDeleteFile, context.Model.Project, context.CancellationToken);
				break;
			case AmazonCommandType.CreateFolder:
				task = driver.CreateFolderAsync(action.CommandCreateFolder, context.Model.Project, context.CancellationToken);
				break;
			case AmazonCommandType.CopyFolder:
				task = driver.CopyFolderAsync(action.CommandCopyFolder, context.Model.Project, context.CancellationToken);
				break;
			case AmazonCommandType.DeleteFolder:
				task = driver.DeleteFolderAsync(action.CommandDeleteFolder, context.Model.Project, context.CancellationToken);
				break;
			default:
				task = Helper.systemfail<Task>(StringLookup.LookupString(-1667708884));
				break;
		}

		return Microsoft.FSharp.Control.FSharpAsync.AwaitTask(task);
	}

	/// <summary>
	/// Listing counterpart; only Files and Folders are handled.
	/// </summary>
	internal static FSharpAsync<Field[]> AmazonListAsync(EvaluationContext context, AmazonCommandAction action, AmazonCommandDriver driver, AmazonCommandType commandType)
	{
		Task<Field[]> task;
		switch (commandType)
		{
			case AmazonCommandType.ListFiles:
				task = driver.ListFilesAsync(action.CommandListFiles, context.Model.Project, context.CancellationToken);
				break;
			case AmazonCommandType.ListFolders:
				task = driver.ListFoldersAsync(action.CommandListFolders, context.Model.Project, context.CancellationToken);
				break;
			default:
				task = Helper.systemfail<Task<Field[]>>(StringLookup.LookupString(-1667708884));
				break;
		}

		return Microsoft.FSharp.Control.FSharpAsync.AwaitTask(task);
	}

	#endregion
}
