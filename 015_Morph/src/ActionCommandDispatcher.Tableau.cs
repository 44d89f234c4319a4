using System.Linq;
using System.Threading.Tasks;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.DataDrivers.Tableau;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;

internal static partial class ActionCommandDispatcher
{
	#region Tableau

	/// <summary>
	/// Signs in to the connector's server (TableauServerCommandDriver.CreateAsync) and runs the command the step
	/// selects; RunTableauCommandAsync disposes the driver.
	/// </summary>
	internal static async Task<ActionResult> RunTableauCommand(EvaluationContext context, TableauCommandAction action)
	{
		var connector = context.RequireConnector<Morph.CSContracts.DataConnectors.TableauDataConnectorBase>(action);
		return await RunTableauCommandAsync(context, action, await TableauServerCommandDriver.CreateAsync(connector, context.CancellationToken));
	}

	/// <summary>
	/// Owns the driver. The finally block disposes it whether processing returns or throws, so
	/// callers must not reuse the driver afterwards.
	/// </summary>
	internal static async Task<ActionResult> RunTableauCommandAsync(EvaluationContext context, TableauCommandAction action, TableauServerCommandDriver driver)
	{
		try
		{
			return await ProcessTableauCommandAction(context, action, driver);
		}
		finally
		{
			Helper.disposer(driver);
		}
	}

	/// <summary>
	/// Runs the command the action selects on the signed-in driver: the extract refresh task it
	/// names, the flow it names (with the flow parameters' values resolved against the run's
	/// parameters and the first row of the input), or the view downloaded as PDF to the file the
	/// command names. Every command passes the input through.
	/// </summary>
	internal static async Task<ActionResult> ProcessTableauCommandAction(EvaluationContext context, TableauCommandAction action, TableauServerCommandDriver driver)
	{
		var token = context.CancellationToken;
		var parameters = context.Model.Parameters;
		var input = (MetaDataset)action.FirstInput;
		switch (action.CommandType)
		{
			case TableauCommandType.Refresh:
				await driver.RunExtractRefreshTaskAsync(action.CommandRefresh.Task, token);
				break;
			case TableauCommandType.RunFlow:
				var runFlow = action.CommandRunFlow;
				var overrides = runFlow.Parameters.Cast<TableauFlowParameter>()
					.Select(p => (p.ParameterName, p.Value.GetTextValue(parameters, input)))
					.ToArray();
				await driver.RunFlowAsync(runFlow.FlowName, overrides, token);
				break;
			case TableauCommandType.DownloadWorkbookView:
				var options = new TableauServerCommandDriver.DownloadViewPdfOptions(action.CommandDownloadWorkbookView, context.Model.Project, parameters, input);
				await driver.RunDownloadWorkbookViewAsync(options, token);
				break;
			default:
				await Helper.systemfail<Task>("Unknown Tableau command type " + action.CommandType + ".");
				break;
		}

		return ActionResults.CreateFromAction(action);
	}

	#endregion
}
