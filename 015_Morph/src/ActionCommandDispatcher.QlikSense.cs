using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Qlik;
using Morph.Engine;
using Morph.FSContracts;

internal static partial class ActionCommandDispatcher
{
	#region Qlik Sense

	/// <summary>
	/// Run Task is the only supported command; every other command type reaches the default arm.
	/// </summary>
	internal static Field[] RunQlikSenseCommand(EvaluationContext context, QlikSenseCommandAction action)
	{
		var dataConnector = context.RequireConnector<QlikServerDataConnector>(action);
		var driver = QlikSenseCommandDriver.Create(dataConnector);
		Task task;
		switch (action.CommandType)
		{
			case QlikSenseCommandType.RunTask:
				task = driver.RunTaskSynchronouslyAsync(action.CommandRunTask, context.Model.Project, context.CancellationToken);
				break;
			default:
				task = Helper.systemfail<Task>(StringLookup.LookupString(-1667707194));
				break;
		}

		var task2 = Microsoft.FSharp.Control.FSharpAsync.AwaitTask(task);
		// Blocks until the driver's synchronous-run task ends, with no timeout. Only the context
		// token can stop the wait early.
		Microsoft.FSharp.Control.FSharpAsync.RunSynchronously(task2, FSharpOption<int>.Some(-1), FSharpOption<CancellationToken>.Some(context.CancellationToken));
		return action.FirstInput.Dataset.Fields;
	}

	#endregion
}
