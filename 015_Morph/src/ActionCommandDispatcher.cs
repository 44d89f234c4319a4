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
	#region Qlik Cloud

	/// <summary>
	/// Turns an app definition into a driver entity. ById uses the stored app id. ByName reads the
	/// named parameter's evaluated value at run time, so the parameter must already be evaluated in
	/// context.Model.Parameters.
	/// </summary>
	internal static QlikCloudDriver.EntityDefinition ResolveQlikAppDefinition(EvaluationContext context, QlikCloudAppDefinition appDefinition)
	{
		var type = appDefinition.Type;
		switch (type)
		{
			case QlikCloudAppDefinitionType.ById:

				return new QlikCloudDriver.EntityDefinition.ById(appDefinition.App.Id);
			case QlikCloudAppDefinitionType.ByName:

				var evaluatedByName = context.Model.Parameters.GetEvaluatedByName(appDefinition.ParameterName);

				return new QlikCloudDriver.EntityDefinition.ByName(evaluatedByName.ValueToString());
			default:
				// Any other definition type ends in a formatted failure, so this method never
				// returns a default entity.
				return Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail<QlikCloudDriver.EntityDefinition, QlikCloudDriver.EntityDefinition>(new Microsoft.FSharp.Core.PrintfFormat<QlikCloudDriver.EntityDefinition, Unit, string, QlikCloudDriver.EntityDefinition>(StringLookup.LookupString(-1667707153)));
		}
	}

	/// <summary>
	/// Reload result handling: Failed always fails and carries the reload log. Success passes the
	/// input fields through. Any other status passes through only when permitFailure is set, and
	/// otherwise fails, naming the status.
	/// </summary>
	internal static Field[] RunQlikCloudReload(EvaluationContext context, QlikCloudCommandAction action, QlikCloudDriver driver, bool permitFailure, QlikCloudCommandBase cmd, Unit u)
	{
		var commandReload = (QlikCloudCommandReloadApp) cmd;
		Task<QlikReloadDescriptor> task;
		var type = commandReload.AppDefinition.Type;
		switch (type)
		{
			case QlikCloudAppDefinitionType.ById:

				// By id, the reload call receives permitFailure; by name, it receives the
				// don't-wait flag in that position. Each branch passes its own value.
				task = driver.PerformAppReload(commandReload.AppDefinition.App.Id, commandReload.PartialReload, permitFailure, context.CancellationToken);
				break;
			case QlikCloudAppDefinitionType.ByName:

				var evaluatedByName = context.Model.Parameters.GetEvaluatedByName(commandReload.AppDefinition.ParameterName);

				task = driver.PerformAppReloadByName(evaluatedByName.ValueToString(), commandReload.PartialReload, commandReload.DontWaitUntilReloadFinishes, context.CancellationToken);
				break;
			default:
				task = Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, Task<QlikReloadDescriptor>>, Task<QlikReloadDescriptor>>(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<string, Task<QlikReloadDescriptor>>, Unit, string, Task<QlikReloadDescriptor>>(StringLookup.LookupString(-1667707343))).Invoke(type.ToString());
				break;
		}

		var task2 = Microsoft.FSharp.Control.FSharpAsync.AwaitTask(task);
		var qlikReloadDescriptor = Microsoft.FSharp.Control.FSharpAsync.RunSynchronously(task2, FSharpOption<int>.Some(-1), FSharpOption<CancellationToken>.Some(context.CancellationToken));
		// The status comes from the descriptor after the task finishes; the wait itself has no
		// timeout.
		switch (qlikReloadDescriptor.Status)
		{
			case QlikReloadStatus.Failed:
				return Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, Field[]>, Field[]>(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<string, Field[]>, Unit, string, Field[]>(StringLookup.LookupString(-1667707327))).Invoke(qlikReloadDescriptor.Log);
			case QlikReloadStatus.Success:
				return action.FirstInput.Dataset.Fields;
			default:
				{
					// With permitFailure, a status that is neither success nor failure still lets
					// the workflow go on with the input fields.
					return permitFailure ? action.FirstInput.Dataset.Fields : Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, Field[]>, Field[]>(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<string, Field[]>, Unit, string, Field[]>(StringLookup.LookupString(-1667707271))).Invoke(qlikReloadDescriptor.Status.ToString());
				}
		}
	}

	/// <summary>
	/// Deletes a remote file, optionally scoped to a space and to an app. When a scope is not
	/// selected, EntityDefinition.None is sent rather than an empty name.
	/// </summary>
	internal static Field[] RunQlikCloudDeleteFile(EvaluationContext context, QlikCloudCommandAction action, QlikCloudDriver driver, QlikCloudCommandBase cmd, Unit u)
	{
		var qlikCloudCommandDeleteFile = (QlikCloudCommandDeleteFile) cmd;
		QlikCloudDriver.EntityDefinition space;
		if (qlikCloudCommandDeleteFile.InSpace)
		{
			space = new QlikCloudDriver.EntityDefinition.ByName(qlikCloudCommandDeleteFile.SpaceName.GetTextValue(context.Model.Parameters, (MetaDataset)action.FirstInput, false));
		}
		else
		{
			space = new QlikCloudDriver.EntityDefinition.None();
		}

		var space2 = space;
		QlikCloudDriver.EntityDefinition app;
		if (qlikCloudCommandDeleteFile.BoundToApp)
		{
			app = ResolveQlikAppDefinition(context, qlikCloudCommandDeleteFile.AppDefinition);
		}
		else
		{
			app = new QlikCloudDriver.EntityDefinition.None();
		}

		var app2 = app;
		var filePath = qlikCloudCommandDeleteFile.RemoteFilePath.GetTextValue(context.Model.Parameters, (MetaDataset)action.FirstInput, false);

		var task = driver.DeleteFile(filePath, space2, app2, context.CancellationToken);
		var task2 = Microsoft.FSharp.Control.FSharpAsync.AwaitTask(task);
		// The flag is false when the driver did not delete a file; how that flag is used depends
		// on the not-found option below.
		var flag = Microsoft.FSharp.Control.FSharpAsync.RunSynchronously(task2, FSharpOption<int>.Some(-1), FSharpOption<CancellationToken>.Some(context.CancellationToken));
		QlikCloudFileNotFoundOption fileNotFoundOption = qlikCloudCommandDeleteFile.FileNotFoundOption;
		// ShowError turns a false flag into a failure. DoNothing ignores it. An unknown option
		// fails even if the delete succeeded, because the delete has already run by this point.
		switch (fileNotFoundOption)
		{
			case QlikCloudFileNotFoundOption.ShowError:
				if (!flag)
				{
					return Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail<Field[], Field[]>(new Microsoft.FSharp.Core.PrintfFormat<Field[], Unit, string, Field[]>(StringLookup.LookupString(-1667707004)));
				}

				return action.FirstInput.Dataset.Fields;
			case QlikCloudFileNotFoundOption.DoNothing:
				return action.FirstInput.Dataset.Fields;
			default:
				return Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, Field[]>, Field[]>(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<string, Field[]>, Unit, string, Field[]>(StringLookup.LookupString(-1667706951))).Invoke(fileNotFoundOption.ToString());
		}
	}

	/// <summary>
	/// Uploads a local file under its own file name, with optional space and app scopes, then maps
	/// the result through the file-exists option.
	/// </summary>
	internal static Field[] RunQlikCloudUpload(EvaluationContext context, QlikCloudCommandAction action, QlikCloudDriver driver, QlikCloudCommandBase cmd, Unit u)
	{
		var qlikCloudCommandUploadFile = (QlikCloudCommandUploadFile) cmd;
		QlikCloudDriver.EntityDefinition space;
		if (qlikCloudCommandUploadFile.PutInSpace)
		{
			space = new QlikCloudDriver.EntityDefinition.ByName(qlikCloudCommandUploadFile.SpaceName.GetTextValue(context.Model.Parameters, (MetaDataset)action.FirstInput, false));
		}
		else
		{
			space = new QlikCloudDriver.EntityDefinition.None();
		}

		var space2 = space;
		QlikCloudDriver.EntityDefinition app;
		if (qlikCloudCommandUploadFile.BindToApp)
		{
			app = ResolveQlikAppDefinition(context, qlikCloudCommandUploadFile.AppDefinition);
		}
		else
		{
			app = new QlikCloudDriver.EntityDefinition.None();
		}

		var app2 = app;
		// The path is resolved to an absolute one first, so GetFileName yields the remote name.
		// For example, a resolved path ending in data\sales.csv uploads as sales.csv.
		var absoluteFilePath = qlikCloudCommandUploadFile.FilePath.GetAbsolutePathValue(context.Model.Project, context.Model.Parameters, (MetaDataset)action.FirstInput);
		var fileName = System.IO.Path.GetFileName(absoluteFilePath);
		QlikCloudFileExistsOption fileExistsOption = qlikCloudCommandUploadFile.FileExistsOption;
		bool replaceFile;
		// Only Replace asks the driver to overwrite. ShowError and ContinueExecution both send
		// false and differ only in how a conflict is handled afterwards.
		switch (fileExistsOption)
		{
			case QlikCloudFileExistsOption.Replace:
				replaceFile = true;
				break;
			case QlikCloudFileExistsOption.ShowError:
				replaceFile = false;
				break;
			case QlikCloudFileExistsOption.ContinueExecution:
				replaceFile = false;
				break;
			default:
				// An unknown option throws before any upload is attempted.
				throw new Exception(StringLookup.LookupString(-1667706938));
		}

		var task = driver.UploadFile(absoluteFilePath, fileName, space2, app2, replaceFile, context.CancellationToken);
		var task2 = Microsoft.FSharp.Control.FSharpAsync.AwaitTask(task);
		var fileUploadResult = Microsoft.FSharp.Control.FSharpAsync.RunSynchronously(task2, FSharpOption<int>.Some(-1), FSharpOption<CancellationToken>.Some(context.CancellationToken));
		switch (fileUploadResult)
		{
			case QlikCloudDriver.FileUploadResult.Success:

				return action.FirstInput.Dataset.Fields;
			// On a conflict, the option is read again. ContinueExecution passes the input through,
			// ShowError throws, and Replace also throws, since an overwrite was already requested.
			case QlikCloudDriver.FileUploadResult.Conflict:
				{
					var fileExistsOption2 = qlikCloudCommandUploadFile.FileExistsOption;
					switch (fileExistsOption2)
					{
						case QlikCloudFileExistsOption.Replace:
							throw new Exception(StringLookup.LookupString(-1667707114));
						case QlikCloudFileExistsOption.ShowError:
							throw new Exception(StringLookup.LookupString(-1667707090));
						case QlikCloudFileExistsOption.ContinueExecution:
							return action.FirstInput.Dataset.Fields;
						default:
							throw new Exception(StringLookup.LookupString(-1667706938));
					}
				}

			default:
				// Any other upload result fails, and the message includes that result's name.
				return Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, Field[]>, Field[]>(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<string, Field[]>, Unit, string, Field[]>(StringLookup.LookupString(-1667707024))).Invoke(fileUploadResult.ToString());
		}
	}

	#endregion

	#region Power BI

	/// <summary>
	/// Wraps the evaluated text as a named workspace. The text is evaluated against the first
	/// input, so it can depend on parameters.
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
	/// With the shared-workspace option off, the workspace is always the user's own workspace, and
	/// any shared name is ignored.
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
	/// Builds and starts one non-listing reporting-service request. Dataflow commands always take a
	/// named workspace, while dataset commands go through ResolveWorkspace and can use the user's
	/// own.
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
				var commandTruncateTable = action.CommandDeleteRows;

				// Delete Rows is sent as a truncate of the whole table. The not-found options for
				// the table and the dataset travel with the request.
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
			default:
				return Helper.systemfail<Task>(StringLookup.LookupString(-1667708542));
		}
	}

	/// <summary>
	/// Workspace listing needs no request. Dataset and dataflow listings follow the same workspace
	/// rules as the commands above.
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
	/// Async form of the listing or pass-through split. The listing set comes from the caller, so
	/// it must match the cases in PowerBiListAsync.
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
	/// Fields only: no extra strings, no warnings, and null for the last field of the result.
	/// </summary>
	internal static Ply<ActionResult> WrapFieldsInResult(Field[] fields)
	{
		return new Ply<ActionResult>(new ActionResult(fields, Array.Empty<string>(), Array.Empty<Warning>(), null));
	}

	/// <summary>
	/// The driver is created after the connector is resolved, and the finally block disposes it
	/// even when processing throws.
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

	internal static Ply<ActionResult> WrapFieldsInResultAlt(Field[] fields)
	{
		return new Ply<ActionResult>(new ActionResult(fields, Array.Empty<string>(), Array.Empty<Warning>(), null));
	}

	/// <summary>
	/// Exports the first dataset in the properties to a table. Columns are mapped by name and type
	/// in their action order.
	/// </summary>
	internal static async Task<ActionResult> RunExportPowerBi(EvaluationContext context, ExportPowerBiAction action)
	{
		var dataConnector = context.RequireConnector<PowerBiDataConnector>(action);
		var properties = action.Properties;
		var item = properties.Item1;
		var columns = action.Columns;
		var powerBiColumns = columns.Select(column => new PowerBiColumn { Name = column.Name, ColumnType = column.Type }).ToArray();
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
	/// Imported fields go through NewFieldsWithFormat, so column formats are kept, unlike the
	/// listing results.
	/// </summary>
	internal static Ply<ActionResult> WrapImportFields(ImportPowerBiAction action, Field[] fields)
	{
		return new Ply<ActionResult>(new ActionResult(action.NewFieldsWithFormat(fields), Array.Empty<string>(), Array.Empty<Warning>(), null));
	}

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

		// Null means no row limit. The top-rows value is read only when the option is on.
		int? topRows;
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
		// Table mode evaluates the named table. Custom mode inserts parameter values into the
		// query text first. Any other mode throws before a driver is created.
		switch (importMode)
		{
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

				daxQuery = new DaxQuery.Custom(context.Model.Parameters.InsertInText(action.CustomDaxQuery, true, null));
				break;
			default:
				throw new Exception(StringLookup.LookupString(-1667707583));
		}

		var importDatasetRequest = new ImportDatasetRequest
		{
			DatasetName = action.SemanticModelName.GetTextValue(context.Model.Parameters, (MetaDataset)action.FirstInput, false),
			Query = daxQuery,
			WorkspaceId = workspaceId,
			Limit = topRows
		};
		// The driver is created only after the whole request is built, so a failed evaluation
		// above leaves nothing to dispose.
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
	/// Runs one non-listing document-portal command. Folder commands pass a null MetaDataset, so
	/// their inputs cannot be resolved against the first input.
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
				// Register the file-list column before the dataset is read by the driver.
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
			default:
				task = Helper.systemfail<Task>(StringLookup.LookupString(-1667708502));
				break;
		}

		return Microsoft.FSharp.Control.FSharpAsync.AwaitTask(task);
	}

	/// <summary>
	/// Listing counterpart. Libraries, files and folders each get their own driver call.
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

	internal static Field[] RunSharePointCommand(EvaluationContext context, SharePointCommandAction action)
	{
		var dataConnector = context.RequireConnector<SharePointDataConnector>(action);
		var driver = new SharePointCommandDriver(dataConnector, context.RunSessionConfig.FileSessionPool);
		var properties = action.Properties;
		// Item1 is the dataset used by the multi-file commands.
		var item = properties.Item1;
		var actions = new[]
		{
			SharePointCommandType.CommandListLibraries,
			SharePointCommandType.CommandListFiles,
			SharePointCommandType.CommandListFolders
		};
		var commandType = action.CommandType;
		// Listing commands return driver columns. All other commands block until done and pass
		// through the input fields.
		var calcValue = actions.Contains(commandType);
		if (calcValue)
		{
			var fsharpAsync = SharePointListAsync(context, action, driver, action.CommandType);
			var array = Microsoft.FSharp.Control.FSharpAsync.RunSynchronously(fsharpAsync, FSharpOption<int>.Some(-1), FSharpOption<CancellationToken>.Some(context.CancellationToken));
			var array2 = new Field[array.Length];
			for (var i = 0; i < array2.Length; i++)
			{
				var field = array[i];
				array2[i] = action.NewField(field.Name, field.Column, (string) null, (int?) null, (ColumnFormat?) null);
			}

			return array2;
		}

		var fsharpAsync2 = SharePointCommandAsync(context, action, driver, item, action.CommandType);
		Microsoft.FSharp.Control.FSharpAsync.RunSynchronously(fsharpAsync2, FSharpOption<int>.Some(-1), FSharpOption<CancellationToken>.Some(context.CancellationToken));
		return action.FirstInput.Dataset.Fields;
	}

	#endregion
}
