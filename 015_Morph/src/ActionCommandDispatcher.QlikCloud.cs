using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers.Qlik;
using Morph.DataDrivers.Qlik.CloudDTO;
using Morph.Engine;
using Morph.FSContracts;

// The Qlik Cloud command runners of ActionCommandDispatcher, moved unchanged out of ActionCommandDispatcher.cs (out:
// it waits on the Power BI and SharePoint command drivers); their app definition types, file options, upload results
// and the reload's success status read under their built names (QlikCloudAppDefinitionType.List and Parameter,
// QlikCloudFileNotFoundOption.Fail, QlikCloudFileExistsOption.Overwrite, Fail and DoNothing, FileUploadResult.Ok and
// AlreadyExistsConflict, QlikReloadStatus.Succeeded), the evaluated parameter's text as EvaluatedValueToString.
// RunQlikCloudCommand, the runner the dispatch calls, is written here: the tree has no caller of the three.
internal static partial class ActionCommandDispatcher
{
	#region Qlik Cloud

	/// <summary>
	/// A Qlik Cloud command step: the driver speaks to the tenant of the action's connector (its tenant URL), and the
	/// reload, upload and delete commands go to their runners below. The reload permits a status other than Failed or
	/// Succeeded when the step does not wait for the reload to finish (it then has the status the reload was created
	/// with). The list commands (ListApps, ListFiles) have no runner anywhere in the tree and end as an unsupported action.
	/// </summary>
	internal static Field[] RunQlikCloudCommand(EvaluationContext context, QlikCloudCommandAction action)
	{
		var dataConnector = context.RequireConnector<QlikCloudDataConnector>(action);
		var driver = new QlikCloudDriver(dataConnector);
		switch (action.CommandType)
		{
			case QlikCloudCommandType.ReloadApp:
				return RunQlikCloudReload(context, action, driver, action.CommandReloadApp.DontWaitUntilReloadFinishes, action.Command, null);
			case QlikCloudCommandType.UploadFile:
				return RunQlikCloudUpload(context, action, driver, action.Command, null);
			case QlikCloudCommandType.DeleteFile:
				return RunQlikCloudDeleteFile(context, action, driver, action.Command, null);
			default:
				return ActionRunner.ThrowUnsupported<Field[]>(null);
		}
	}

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
			case QlikCloudAppDefinitionType.List:

				return new QlikCloudDriver.EntityDefinition.ById(appDefinition.App.Id);
			case QlikCloudAppDefinitionType.Parameter:

				var evaluatedByName = context.Model.Parameters.GetEvaluatedByName(appDefinition.ParameterName);

				return new QlikCloudDriver.EntityDefinition.ByName(evaluatedByName.EvaluatedValueToString());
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
			case QlikCloudAppDefinitionType.List:

				// By id, the reload call receives permitFailure; by name, it receives the
				// don't-wait flag in that position. Each branch passes its own value.
				task = driver.PerformAppReload(commandReload.AppDefinition.App.Id, commandReload.PartialReload, permitFailure, context.CancellationToken);
				break;
			case QlikCloudAppDefinitionType.Parameter:

				var evaluatedByName = context.Model.Parameters.GetEvaluatedByName(commandReload.AppDefinition.ParameterName);

				task = driver.PerformAppReloadByName(evaluatedByName.EvaluatedValueToString(), commandReload.PartialReload, commandReload.DontWaitUntilReloadFinishes, context.CancellationToken);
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
			case QlikReloadStatus.Succeeded:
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
			space = new QlikCloudDriver.EntityDefinition.ByName(qlikCloudCommandDeleteFile.SpaceName.GetTextValue(context.Model.Parameters, action.FirstInput, false));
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
		var filePath = qlikCloudCommandDeleteFile.RemoteFilePath.GetTextValue(context.Model.Parameters, action.FirstInput, false);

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
			case QlikCloudFileNotFoundOption.Fail:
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
			space = new QlikCloudDriver.EntityDefinition.ByName(qlikCloudCommandUploadFile.SpaceName.GetTextValue(context.Model.Parameters, action.FirstInput, false));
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
		var absoluteFilePath = qlikCloudCommandUploadFile.FilePath.GetAbsolutePathValue(context.Model.Project, context.Model.Parameters, action.FirstInput);
		var fileName = System.IO.Path.GetFileName(absoluteFilePath);
		QlikCloudFileExistsOption fileExistsOption = qlikCloudCommandUploadFile.FileExistsOption;
		bool replaceFile;
		// Only Replace asks the driver to overwrite. ShowError and ContinueExecution both send
		// false and differ only in how a conflict is handled afterwards.
		switch (fileExistsOption)
		{
			case QlikCloudFileExistsOption.Overwrite:
				replaceFile = true;
				break;
			case QlikCloudFileExistsOption.Fail:
				replaceFile = false;
				break;
			case QlikCloudFileExistsOption.DoNothing:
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
			case QlikCloudDriver.FileUploadResult.Ok:

				return action.FirstInput.Dataset.Fields;
			// On a conflict, the option is read again. ContinueExecution passes the input through,
			// ShowError throws, and Replace also throws, since an overwrite was already requested.
			case QlikCloudDriver.FileUploadResult.AlreadyExistsConflict:
				{
					var fileExistsOption2 = qlikCloudCommandUploadFile.FileExistsOption;
					switch (fileExistsOption2)
					{
						case QlikCloudFileExistsOption.Overwrite:
							throw new Exception(StringLookup.LookupString(-1667707114));
						case QlikCloudFileExistsOption.Fail:
							throw new Exception(StringLookup.LookupString(-1667707090));
						case QlikCloudFileExistsOption.DoNothing:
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
}
