using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.MorphServer;
using Morph.DataDrivers.MorphServer.Requests;
using Morph.Engine;
using MorphServerCommandDriver = Morph.DataDrivers.MorphServer.MorphServerCommandDriver;
using Morph.FSContracts;

internal static partial class ActionCommandDispatcher
{
	#region Morph Server

	/// <summary>
	/// Runs one non-listing command. The switch only starts the driver call; nothing waits on it
	/// until the returned async is run.
	/// </summary>
	internal static FSharpAsync<Unit> MorphServerCommandAsync(EvaluationContext context, MorphServerCommandAction action, MorphServerCommandDriver driver, MorphServerCommandType commandType)
	{
		Task task;
		switch (commandType)
		{
			case MorphServerCommandType.RunTask:

				var cmdRunTask = action.CommandRunTask;
				// GetTaskId takes the module parameters and the first input, so the task can be
				// fixed in the command or resolved from parameter values at run time.
				Guid guid = cmdRunTask.Task.GetTaskId(action.Module.Parameters, action.FirstInput);
				task = driver.RunTaskAsync(cmdRunTask, guid, context.Model.Project, context.CancellationToken);
				break;
			case MorphServerCommandType.EnableDisableTask:

				var cmdEnableDisableTask = action.CommandEnableDisableTask;
				var guid2 = cmdEnableDisableTask.Task.GetTaskId(action.Module.Parameters, action.FirstInput);
				// The already-in-same-state option travels with the request, so the driver, not
				// this dispatcher, decides what happens when the task already has the requested
				// mode.
				task = driver.EnableDisableTaskAsync(
					new TaskEnableDisableRequest
					{
						TaskId = guid2,
						TaskMode = cmdEnableDisableTask.Mode,
						TaskAlreadyInSameStateAction = cmdEnableDisableTask.TaskAlreadyEnabledDisabledOption
					}, context.CancellationToken);
				break;
			case MorphServerCommandType.UploadFile:
				task = driver.UploadFileAsync(action.CommandUploadFile, context.Model.Project, context.CancellationToken);
				break;
			case MorphServerCommandType.DownloadFile:
				task = driver.DownloadFileAsync(action.CommandDownloadFile, context.Model.Project, context.CancellationToken);
				break;
			case MorphServerCommandType.DeleteFile:
				task = driver.DeleteFileAsync(action.CommandDeleteFile, context.Model.Project, context.CancellationToken);
				break;
			case MorphServerCommandType.DeleteFolder:
				task = driver.DeleteFolderAsync(action.CommandDeleteFolder, context.Model.Project, context.CancellationToken);
				break;
			case MorphServerCommandType.CreateFolder:
				task = driver.CreateFolderAsync(action.CommandCreateFolder, context.Model.Project, context.CancellationToken);
				break;
			case MorphServerCommandType.RenameFolder:
				task = driver.RenameFolderAsync(action.CommandRenameFolder, context.Model.Project, context.CancellationToken);
				break;
			case MorphServerCommandType.RenameFile:
				task = driver.RenameFileAsync(action.CommandRenameFile, context.Model.Project, context.CancellationToken);
				break;
			default:
				task = Helper.systemfail<Task>(StringLookup.LookupString(-1667707206));
				break;
		}
		// All cases build a plain Task; AwaitTask turns it into an F# async so callers run every
		// branch the same way with RunSynchronously.
		return Microsoft.FSharp.Control.FSharpAsync.AwaitTask(task);
	}

	/// <summary>
	/// Listing counterpart of MorphServerCommandAsync. It only covers the four listing types
	/// checked in RunMorphServerCommand.
	/// </summary>
	internal static FSharpAsync<Field[]> MorphServerListAsync(EvaluationContext context, MorphServerCommandAction action, MorphServerCommandDriver driver, MorphServerCommandType commandType)
	{
		Task<Field[]> task;
		switch (commandType)
		{
			case MorphServerCommandType.ListFiles:

				var cmdListFiles = action.CommandListFiles;
				task = driver.FileListAsync(cmdListFiles, context.Model.Project, context.CancellationToken);
				break;
			case MorphServerCommandType.ListFolders:

				var cmdListFolders = action.CommandListFolders;
				task = driver.FoldersListAsync(cmdListFolders, context.Model.Project, context.CancellationToken);
				break;
			case MorphServerCommandType.ListTasks:

				var cmdListTasks = action.CommandListTasks;
				task = driver.TaskListAsync(cmdListTasks, context.Model.Project, context.CancellationToken);
				break;
			case MorphServerCommandType.FindFilesRecursively:

				var cmdFindFilesRecursively = action.CommandFindFilesRecursively;
				task = driver.FindFilesRecursivelyAsync(cmdFindFilesRecursively, context.Model.Project, context.CancellationToken);
				break;
			default:
				task = Helper.systemfail<Task<Field[]>>(StringLookup.LookupString(-1667707206));
				break;
		}
		return Microsoft.FSharp.Control.FSharpAsync.AwaitTask(task);
	}

	/// <summary>
	/// Entry point for a command action. It returns the output schema: listing results for listing
	/// commands, otherwise the first input's fields once the command has completed.
	/// </summary>
	internal static Field[] RunMorphServerCommand(EvaluationContext context, MorphServerCommandAction action)
	{
		var dataConnector = context.GetDataConnector<MorphServerDataConnector>(action);
		MorphServerCommandType commandType;
		MorphServerCommandDriver driver;
		var engineClient = context.RunSessionConfig.Client;
		// Only a server-hosted engine passes its execution context (initiator, definition name,
		// token source and id) to the driver. Any other client passes None, so the driver runs
		// without that context.
		if (engineClient.IsServer)
		{
			var clientContext = ((EngineClient.Server)engineClient).Item;
			var initiatorContextDescriptor = clientContext.InvocatorDetails.InitiatorContextDescriptor;
			var definitionName = clientContext.SpaceName;
			var tokenSource = clientContext.SpaceFileResolver;
			var xid = clientContext.InstanceRunId;
			var executionContext = new ServerExecutionContext(initiatorContextDescriptor, definitionName, tokenSource, xid);
			driver = new MorphServerCommandDriver(dataConnector, context.ServerConnections, FSharpOption<ServerExecutionContext>.Some(executionContext));
		}
		else
		{
			// A null FSharpOption is F#'s None; passing it explicitly picks the constructor
			// overload without an execution context.
			driver = new MorphServerCommandDriver(dataConnector, context.ServerConnections, null);
		}


		var actions = new[]
		{
			MorphServerCommandType.FindFilesRecursively,
			MorphServerCommandType.ListFiles,
			MorphServerCommandType.ListFolders,
			MorphServerCommandType.ListTasks
		};
		commandType = action.CommandType;
		// Listing commands return the driver's result columns, and every other command passes the
		// input columns through unchanged. A command type added to the listing set must also get a
		// case in MorphServerListAsync, or it reaches that method's default arm.
		var calcValue = actions.Contains(commandType);
		if (calcValue)
		{
			var fsharpAsync = MorphServerListAsync(context, action, driver, action.CommandType);
			// Timeout -1 means no timeout, so the only way to stop a long listing early is
			// cancelling the context.CancellationToken token that is also passed here.
			var array = Microsoft.FSharp.Control.FSharpAsync.RunSynchronously(fsharpAsync, FSharpOption<int>.Some(-1), FSharpOption<CancellationToken>.Some(context.CancellationToken));
			var array2 = new Field[array.Length];
			for (var i = 0; i < array2.Length; i++)
			{
				var field = array[i];
				// Each returned field is rebuilt through action.NewField so it belongs to this
				// action, keeping only name and column and dropping any format. Zero returned
				// fields give an empty result schema rather than an error.
				array2[i] = action.NewField(field.Name, field.Column, null, null, null);
			}

			return array2;
		}

		var fsharpAsync2 = MorphServerCommandAsync(context, action, driver, action.CommandType);
		Microsoft.FSharp.Control.FSharpAsync.RunSynchronously(fsharpAsync2, FSharpOption<int>.Some(-1), FSharpOption<CancellationToken>.Some(context.CancellationToken));
		// Returned only after RunSynchronously finishes, so a failed or cancelled command throws
		// here and no fields are returned.
		return action.FirstInput.Dataset.Fields;
	}

	#endregion
}
