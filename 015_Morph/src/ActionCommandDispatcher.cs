/*
 * Runs Power BI and SharePoint command, export and import actions for the evaluation engine. Each
 * entry point first requires the action's connector from the context, then builds a driver over
 * it. Text settings are resolved against the model parameters and the action's first input. The
 * work is then routed by command type. List-type commands return freshly built fields that
 * describe the listed items. Other commands run for their side effect and pass the first input's
 * fields through unchanged. Power BI calls await Tasks, while SharePoint calls wrap Tasks in F#
 * async and block until they finish.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Ply;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.DataDrivers.AmazonServices;
using Morph.DataDrivers.GoogleApi.Drive;
using Morph.DataDrivers.MorphServer;
using Morph.DataDrivers.MorphServer.Requests;
using Morph.DataDrivers.PowerBi;
using Morph.DataDrivers.PowerBi.Model;
using Morph.DataDrivers.PowerBi.Requests;
using Morph.DataDrivers.Qlik;
using Morph.DataDrivers.Qlik.CloudDTO;
using Morph.DataDrivers.SharePoint;
using Morph.DataDrivers.Tableau;
using Morph.Engine;
using Morph.Engine.Types;
using MorphServerCommandDriver = Morph.DataDrivers.MorphServer.MorphServerCommandDriver;
using Morph.FSContracts;

internal static partial class ActionCommandDispatcher
{
	#region Power BI

	/// <summary>
	/// Evaluates the workspace name against the model parameters and the first input, passing false
	/// as the third flag, and wraps the text as a named workspace. FirstInput must be a
	/// MetaDataset, or the cast throws InvalidCastException.
	/// </summary>
	internal static WorkspaceId ResolveNamedWorkspace(EvaluationContext context, PowerBiCommandAction action, TypifiedText workspaceName)
	{
		var mlm = context.Model.Parameters;
		var firstInput = (MetaDataset)action.FirstInput;
		var textValue = workspaceName.GetTextValue(mlm, firstInput, false);
		var workspaceId = new WorkspaceId.NamedWorkspace(textValue);
		return workspaceId;
	}

	/// <summary>
	/// Chooses between a shared workspace and the user's own. For example, UseSharedWorkspace =
	/// true with SharedWorkspaceName resolving to "Sales" yields NamedWorkspace("Sales"). When the
	/// flag is false, the name is ignored and WorkspaceId.My is returned.
	/// </summary>
	internal static WorkspaceId ResolveWorkspace(EvaluationContext context, PowerBiCommandAction action, PowerBiWorkspaceDefinition workspaceDef)
	{
		WorkspaceId workspaceId;
		if (workspaceDef.UseSharedWorkspace)
		{
			workspaceId = ResolveNamedWorkspace(context, action, workspaceDef.SharedWorkspaceName);
		}
		else
		{
			workspaceId = WorkspaceId.My;
		}

		return workspaceId;
	}

	/// <summary>
	/// Builds the request for one non-list Power BI command and returns the driver's Task without
	/// awaiting it, so the caller awaits completion. Every request carries the context's
	/// cancellation token.
	/// </summary>
	internal static Task PowerBiCommandAsync(EvaluationContext context, PowerBiCommandAction action, PowerBiCommandDriver driver, PowerBiCommandType commandType)
	{
		switch (commandType)
		{
			case PowerBiCommandType.CommandRefreshDataset:
			{
				var commandRefreshDataset = action.CommandRefreshDataset;

				var refreshDatasetRequest = new RefreshDatasetRequest
				{
					DatasetName = commandRefreshDataset.DatasetName.GetTextValue(context.Model.Parameters, (MetaDataset)action.FirstInput, false),
					NotifyOption = commandRefreshDataset.RefreshNotifyOption,
					WorkspaceId = ResolveWorkspace(context, action, commandRefreshDataset.WorkspaceDefinition)
				};
				return driver.RefreshDatasetAsync(refreshDatasetRequest, context.CancellationToken);
			}
			case PowerBiCommandType.CommandDeleteRows:
			{
				// The delete-rows command is sent as a table truncation, together with what to do
				// when the table or the dataset is not found.
				var commandTruncateTable = action.CommandDeleteRows;

				var request = new TruncateTableRequest
				{
					DatasetName = commandTruncateTable.DatasetName.GetTextValue(context.Model.Parameters, (MetaDataset)action.FirstInput, false),
					TableName = commandTruncateTable.TableName.GetTextValue(context.Model.Parameters, (MetaDataset)action.FirstInput, false),
					TableNotFoundOption = commandTruncateTable.TableNotFoundOption,
					DatasetNotFoundOption = commandTruncateTable.DatasetNotFoundOption,
					WorkspaceId = ResolveWorkspace(context, action, commandTruncateTable.WorkspaceDefinition)
				};
				return driver.TruncateTableAsync(request, context.CancellationToken);
			}
			case PowerBiCommandType.CommandRefreshDataflow:
			{
				var commandRefreshDataflow = action.CommandRefreshDataflow;

				var refreshDataflowRequest = new RefreshDataflowRequest
				{
					DataflowName = commandRefreshDataflow.DataflowName.GetTextValue(context.Model.Parameters, (MetaDataset)action.FirstInput, false),
					NotifyOption = commandRefreshDataflow.RefreshNotifyOption,
					WorkspaceId = ResolveNamedWorkspace(context, action, commandRefreshDataflow.WorkspaceName)
				};
				return driver.RefreshDataflowAsync(refreshDataflowRequest, context.CancellationToken);
			}
			// Any command type not handled above, list types included, goes to Helper.systemfail
			// with a looked-up message instead of returning a driver Task.
			default:
				return Helper.systemfail<Task>(StringLookup.LookupString(-1667708542));
		}
	}

	/// <summary>
	/// Returns the driver's field list for the three list command types. Listing workspaces needs
	/// no request, because it takes only the cancellation token.
	/// </summary>
	internal static Task<Field[]> PowerBiListAsync(EvaluationContext context, PowerBiCommandAction action, PowerBiCommandDriver driver, PowerBiCommandType commandType)
	{
		switch (commandType)
		{
			case PowerBiCommandType.CommandListWorkspaces:
				return driver.ListWorkspacesAsync(context.CancellationToken);
			case PowerBiCommandType.CommandListDatasets:
			{
				var commandListDatasets = action.CommandListDatasets;

				var request = new ListDatasetsRequest
				{
					WorkspaceId = ResolveWorkspace(context, action, commandListDatasets.WorkspaceDefinition)
				};
				return driver.ListDatasetsAsync(request, context.CancellationToken);
			}
			case PowerBiCommandType.CommandListDataflows:
			{
				var commandListDataflows = action.CommandListDataflows;

				var request = new ListDataflowsRequest
				{
					WorkspaceId = ResolveNamedWorkspace(context, action, commandListDataflows.WorkspaceName)
				};
				return driver.ListDataflowsAsync(request, context.CancellationToken);
			}
			default:
				return Helper.systemfail<Task<Field[]>>(StringLookup.LookupString(-1667708542));
		}
	}

	/// <summary>
	/// Routes by membership in listActions. A list command's fields are rebuilt through
	/// action.NewField, keeping each name and column and passing null for the remaining arguments.
	/// For example, three listed datasets give a new array of three fields in the same order. Any
	/// other command is awaited for its effect, and the first input's dataset fields are returned
	/// as they are.
	/// </summary>
	internal static async Task<Field[]> PowerBiCommandRunAsync(EvaluationContext context, PowerBiCommandAction action, PowerBiCommandType[] listActions, PowerBiCommandDriver driver, PowerBiCommandType commandType)
	{
		if (listActions.Contains(commandType))
		{
			var array = await PowerBiListAsync(context, action, driver, commandType);
			var array2 = new Field[array.Length];
			for (var i = 0; i < array2.Length; i++)
			{
				var field = array[i];
				array2[i] = action.NewField(field.Name, field.Column, (string) null, (int?) null, (ColumnFormat?) null);
			}

			return array2;
		}

		await PowerBiCommandAsync(context, action, driver, commandType);
		return action.FirstInput.Dataset.Fields;
	}

	/// <summary>
	/// Wraps fields in an already-completed Ply result with empty string and warning arrays and a
	/// null last argument.
	/// </summary>
	internal static Ply<ActionResult> WrapFieldsInResult(Field[] fields)
	{
		return new Ply<ActionResult>(new ActionResult(fields, Array.Empty<string>(), Array.Empty<Warning>(), null));
	}

	/// <summary>
	/// The array built here is the set of Power BI command types treated as list commands.
	/// Helper.disposer is called in finally, so the driver is handed to it even when processing
	/// throws or is cancelled.
	/// </summary>
	internal static async Task<ActionResult> RunPowerBiCommand(EvaluationContext context, PowerBiCommandAction action)
	{
		var dataConnector = context.RequireConnector<PowerBiDataConnector>(action);
		var actions = new[]
		{
			PowerBiCommandType.CommandListWorkspaces,
			PowerBiCommandType.CommandListDataflows,
			PowerBiCommandType.CommandListDatasets
		};
		var driver = new PowerBiCommandDriver(dataConnector);

		try
		{
			return await ProcessPowerBiCommandAction(context, action, actions, driver);
		}
		finally
		{
			Helper.disposer(driver);
		}
	}

	/// <summary>
	/// Builds the same completed result shape as WrapFieldsInResult.
	/// </summary>
	internal static Ply<ActionResult> WrapFieldsInResultAlt(Field[] fields)
	{
		return new Ply<ActionResult>(new ActionResult(fields, Array.Empty<string>(), Array.Empty<Warning>(), null));
	}

	/// <summary>
	/// Assembles one export request from the action and sends it through a dataset command driver.
	/// The dataset exported is Item1 of the action's Properties.
	/// </summary>
	internal static async Task<ActionResult> RunExportPowerBi(EvaluationContext context, ExportPowerBiAction action)
	{
		var dataConnector = context.RequireConnector<PowerBiDataConnector>(action);
		var properties = action.Properties;
		var item = properties.Item1;
		var columns = action.Columns;
		// Each action column becomes a PowerBiColumn that keeps only its name and type, in the
		// original column order.
		var powerBiColumns = columns.Select(column => new PowerBiColumn { Name = column.Name, ColumnType = column.Type }).ToArray();
		var powerBiWorkspaceDefinition = action.WorkspaceDefinition;
		WorkspaceId workspaceId;
		// Resolves the workspace inline with the same rule as ResolveWorkspace: a shared name
		// evaluated as text, otherwise My.
		if (powerBiWorkspaceDefinition.UseSharedWorkspace)
		{
			var workspaceIdArg = powerBiWorkspaceDefinition.SharedWorkspaceName;

			var mlm = context.Model.Parameters;
			var firstInput = (MetaDataset)action.FirstInput;
			var textValue = workspaceIdArg.GetTextValue(mlm, firstInput, false);
			workspaceId = new WorkspaceId.NamedWorkspace(textValue);
		}
		else
		{
			workspaceId = WorkspaceId.My;
		}

		var powerBiDataset = action.DatasetName.GetTextValue(context.Model.Parameters, (MetaDataset)action.FirstInput, false);
		var tableName = action.TableName.GetTextValue(context.Model.Parameters, (MetaDataset)action.FirstInput, false);
		var exportDatasetRequest = new ExportDatasetRequest
		{
			Dataset = item,
			DatasetName = powerBiDataset,
			TableName = tableName,
			Columns = powerBiColumns,
			CollectResults = (action.ExportFailureOption == ExportPowerBiFailureOption.ReportResults),
			UpdateTableSchema = action.UpdateTableColumnSet,
			CreateDatasetIfDoesntExist = action.CreateDatasetIfDoesntExist,
			WorkspaceId = workspaceId
		};
		var driver = new PowerBiDatasetCommandDriver(dataConnector);
		// The driver is handed to Helper.disposer in finally, whatever the outcome of
		// ProcessExportPowerBiAction.
		try
		{
			return await ProcessExportPowerBiAction(context, exportDatasetRequest, driver);
		}
		finally
		{
			Helper.disposer(driver);
		}
	}

	/// <summary>
	/// Unlike the command wrappers, this one passes the fields through action.NewFieldsWithFormat
	/// before building the result.
	/// </summary>
	internal static Ply<ActionResult> WrapImportFields(ImportPowerBiAction action, Field[] fields)
	{
		return new Ply<ActionResult>(new ActionResult(action.NewFieldsWithFormat(fields), Array.Empty<string>(), Array.Empty<Warning>(), null));
	}

	/// <summary>
	/// Builds a DAX import request: the workspace, an optional row limit, a query chosen by import
	/// mode, and the semantic model name.
	/// </summary>
	internal static async Task<ActionResult> RunImportPowerBi(EvaluationContext context, ImportPowerBiAction action)
	{
		var dataConnector = context.RequireConnector<PowerBiDataConnector>(action);
		var powerBiWorkspaceDefinition = action.WorkspaceDefinition;
		WorkspaceId workspaceId;
		if (powerBiWorkspaceDefinition.UseSharedWorkspace)
		{
			var workspaceIdArg = powerBiWorkspaceDefinition.SharedWorkspaceName;

			var mlm = context.Model.Parameters;
			var firstInput = (MetaDataset)action.FirstInput;
			var textValue = workspaceIdArg.GetTextValue(mlm, firstInput, false);
			workspaceId = new WorkspaceId.NamedWorkspace(textValue);
		}
		else
		{
			workspaceId = WorkspaceId.My;
		}

		int? topRows;
		// The row limit is evaluated as an integer only when UseTopRows is set. Otherwise Limit
		// stays null, which sends no limit.
		if (action.UseTopRows)
		{
			topRows = action.TopRows.GetIntValue(context.Model.Parameters, (MetaDataset)action.FirstInput);
		}
		else
		{
			topRows = null;
		}

		var importMode = action.ImportMode;
		DaxQuery daxQuery;
		switch (importMode)
		{
			// ImportTable evaluates the table name and builds an EvaluateTable query from it.
			case PowerBiImportMode.ImportTable:
			{
				var daxTableName = action.TableName;

				var mlm2 = context.Model.Parameters;
				var firstInput2 = (MetaDataset)action.FirstInput;
				var textValue2 = daxTableName.GetTextValue(mlm2, firstInput2, false);
				daxQuery = new DaxQuery.EvaluateTable(textValue2);
				break;
			}
			case PowerBiImportMode.ImportCustom:

				// ImportCustom expands parameters in the custom DAX text with InsertInText(…,
				// true, null). Unlike the other settings, it is not evaluated against the first
				// input.
				daxQuery = new DaxQuery.Custom(context.Model.Parameters.InsertInText(action.CustomDaxQuery, true, null));
				break;
			default:
				// Any other import mode throws before a driver is created.
				throw new Exception(StringLookup.LookupString(-1667707583));
		}

		var importDatasetRequest = new ImportDatasetRequest
		{
			DatasetName = action.SemanticModelName.GetTextValue(context.Model.Parameters, (MetaDataset)action.FirstInput, false),
			Query = daxQuery,
			WorkspaceId = workspaceId,
			Limit = topRows
		};
		// The driver is created only after the request is fully built. It is handed to
		// Helper.disposer in finally.
		var driver = new PowerBiDatasetCommandDriver(dataConnector);

		try
		{
			return await ProcessImportPowerBiAction(context, action, importDatasetRequest, driver);
		}
		finally
		{
			Helper.disposer(driver);
		}
	}

	#endregion

	#region SharePoint

	/// <summary>
	/// Starts the driver Task for one non-list SharePoint command and wraps it with
	/// FSharpAsync.AwaitTask for the caller to run. Every call receives the model's Project and the
	/// cancellation token.
	/// </summary>
	internal static FSharpAsync<Unit> SharePointCommandAsync(EvaluationContext context, SharePointCommandAction action, SharePointCommandDriver driver, Dataset dataset, SharePointCommandType commandType)
	{
		Task task;
		switch (commandType)
		{
			case SharePointCommandType.CommandDownloadFile:
			{
				var cmdDownloadFile = action.CommandDownloadFile;
				task = driver.DownloadFileAsync(cmdDownloadFile, context.Model.Project, context.CancellationToken);
				break;
			}
			case SharePointCommandType.CommandDownloadFiles:
			{
				// The multi-file download, upload and delete commands read their file list from a
				// column of the input dataset. They register that column with InvolvedInputField
				// before starting, and they are the only commands given the dataset.
				action.InvolvedInputField(action.CommandDownloadFiles.FileListColumnName);
				var cmdDownloadFiles = action.CommandDownloadFiles;
				task = driver.DownloadFilesAsync(cmdDownloadFiles, context.Model.Project, dataset, context.CancellationToken);
				break;
			}
			case SharePointCommandType.CommandDownloadFolder:
			{
				var cmdDownloadFolder = action.CommandDownloadFolder;
				task = driver.DownloadFolderAsync(cmdDownloadFolder, context.Model.Project, context.CancellationToken);
				break;
			}
			case SharePointCommandType.CommandUploadFile:
			{
				var cmdUploadFile = action.CommandUploadFile;
				task = driver.UploadFileAsync(cmdUploadFile, context.Model.Project, context.CancellationToken);
				break;
			}
			case SharePointCommandType.CommandUploadFiles:
			{
				action.InvolvedInputField(action.CommandUploadFiles.FileListColumnName);
				var cmdUploadFiles = action.CommandUploadFiles;
				task = driver.UploadFilesAsync(cmdUploadFiles, context.Model.Project, dataset, context.CancellationToken);
				break;
			}
			case SharePointCommandType.CommandUploadFolder:
			{
				var cmdUploadFolder = action.CommandUploadFolder;
				task = driver.UploadFolderAsync(cmdUploadFolder, context.Model.Project, context.CancellationToken);
				break;
			}
			case SharePointCommandType.CommandDeleteFile:
			{
				var cmdDeleteFile = action.CommandDeleteFile;
				task = driver.DeleteFileAsync(cmdDeleteFile, context.Model.Project, context.CancellationToken);
				break;
			}
			case SharePointCommandType.CommandDeleteFiles:
			{
				action.InvolvedInputField(action.CommandDeleteFiles.FileListColumnName);
				var cmdDeleteFiles = action.CommandDeleteFiles;
				task = driver.DeleteFilesAsync(cmdDeleteFiles, context.Model.Project, dataset, context.CancellationToken);
				break;
			}
			case SharePointCommandType.CommandCreateFolder:
			{
				var cmdCreateFolder = action.CommandCreateFolder;
				// The folder commands pass a null MetaDataset as their last argument.
				task = driver.CreateFolderAsync(cmdCreateFolder, context.Model.Project, context.CancellationToken, (MetaDataset)null);
				break;
			}
			case SharePointCommandType.CommandRenameFolder:
			{
				var cmdRenameFolder = action.CommandRenameFolder;
				task = driver.RenameFolderAsync(cmdRenameFolder, context.Model.Project, context.CancellationToken, (MetaDataset)null);
				break;
			}
			case SharePointCommandType.CommandCopyFolder:
			{
				var cmdCopyFolder = action.CommandCopyFolder;
				task = driver.CopyFolderAsync(cmdCopyFolder, context.Model.Project, context.CancellationToken, (MetaDataset)null);
				break;
			}
			case SharePointCommandType.CommandDeleteFolder:
			{
				var cmdDeleteFolder = action.CommandDeleteFolder;
				task = driver.DeleteFolderAsync(cmdDeleteFolder, context.Model.Project, context.CancellationToken, (MetaDataset)null);
				break;
			}
			// Unhandled types, the list types among them, get their Task from Helper.systemfail
			// with a looked-up message.
			default:
				task = Helper.systemfail<Task>(StringLookup.LookupString(-1667708502));
				break;
		}

		return Microsoft.FSharp.Control.FSharpAsync.AwaitTask(task);
	}

	/// <summary>
	/// Selects the driver's list call for files, folders or document libraries and wraps its Task
	/// as F# async. The folder and library calls pass a null MetaDataset.
	/// </summary>
	internal static FSharpAsync<Field[]> SharePointListAsync(EvaluationContext context, SharePointCommandAction action, SharePointCommandDriver driver, SharePointCommandType commandType)
	{
		Task<Field[]> task;
		switch (commandType)
		{
			case SharePointCommandType.CommandListFiles:
			{
				var cmdListFiles = action.CommandListFiles;
				task = driver.ListFilesAsync(cmdListFiles, context.Model.Project, context.CancellationToken);
				break;
			}
			case SharePointCommandType.CommandListFolders:
			{
				var cmdListFolders = action.CommandListFolders;
				task = driver.ListFoldersAsync(cmdListFolders, context.Model.Project, context.CancellationToken, (MetaDataset)null);
				break;
			}
			case SharePointCommandType.CommandListLibraries:
			{
				var cmdListLibraries = action.CommandListLibraries;
				task = driver.ListDocumentLibrariesAsync(cmdListLibraries, context.Model.Project, context.CancellationToken, (MetaDataset)null);
				break;
			}
			default:
				task = Helper.systemfail<Task<Field[]>>(StringLookup.LookupString(-1667708502));
				break;
		}

		return Microsoft.FSharp.Control.FSharpAsync.AwaitTask(task);
	}

	/// <summary>
	/// Runs a SharePoint command synchronously on the calling thread. The driver takes the
	/// connector and the run session's file session pool. Item1 of the action's Properties is the
	/// dataset handed to the multi-file commands.
	/// </summary>
	internal static Field[] RunSharePointCommand(EvaluationContext context, SharePointCommandAction action)
	{
		var dataConnector = context.RequireConnector<SharePointDataConnector>(action);
		var driver = new SharePointCommandDriver(dataConnector, context.RunSessionConfig.FileSessionPool);
		var properties = action.Properties;
		var item = properties.Item1;
		// This array lists the SharePoint command types that produce new fields rather than
		// passing the input through.
		var actions = new[]
		{
			SharePointCommandType.CommandListLibraries,
			SharePointCommandType.CommandListFiles,
			SharePointCommandType.CommandListFolders
		};
		var commandType = action.CommandType;
		var calcValue = actions.Contains(commandType);
		if (calcValue)
		{
			var fsharpAsync = SharePointListAsync(context, action, driver, action.CommandType);
			// RunSynchronously blocks with a timeout of -1, meaning no timeout, and uses the
			// context's token, so only cancellation or a failure ends the wait early.
			var array = Microsoft.FSharp.Control.FSharpAsync.RunSynchronously(fsharpAsync, FSharpOption<int>.Some(-1), FSharpOption<CancellationToken>.Some(context.CancellationToken));
			// Each listed field is rebuilt through action.NewField with the same name and column,
			// so the output keeps the listed count and order.
			var array2 = new Field[array.Length];
			for (var i = 0; i < array2.Length; i++)
			{
				var field = array[i];
				array2[i] = action.NewField(field.Name, field.Column, (string) null, (int?) null, (ColumnFormat?) null);
			}

			return array2;
		}

		var fsharpAsync2 = SharePointCommandAsync(context, action, driver, item, action.CommandType);
		// The command result is discarded once it completes. The step then yields the first
		// input's fields unchanged.
		Microsoft.FSharp.Control.FSharpAsync.RunSynchronously(fsharpAsync2, FSharpOption<int>.Some(-1), FSharpOption<CancellationToken>.Some(context.CancellationToken));
		return action.FirstInput.Dataset.Fields;
	}

	#endregion
}
