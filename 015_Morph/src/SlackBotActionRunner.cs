/*
 * Runs a Slackbot action by resolving its Slackbot connector, creating a driver for it and handing
 * the work to handleSlackBotActionAsync. The driver is disposed whether that call finishes or
 * throws. BuildResult returns a completed ActionResult that carries the input fields through, with
 * no output names or warnings.
 */
using System;
using System.Threading.Tasks;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.DataDrivers.SlackBot;
using Morph.FSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.Server.Sdk.Helper;

/// <summary>
/// An action which is handled by a Slackbot implementation.
/// Requires a Slackbot connector.
/// See https://api.slack.com/bot-users
/// </summary>
internal static partial class SlackBotActionRunner
{
	internal static async Task<ActionResult> ExecuteSlackBotAsync(EvaluationContext context, SlackBotAction action)
	{
        var props = action.Properties;
        // The input fields are the second item of the action's Properties tuple.
        var inputFields = props.Item2;

		var connector = context.RequireConnector<SlackBotDataConnector>(action);
        var driver = new SlackBotDriver(connector);
        try
        {
            return await handleSlackBotActionAsync(context, action, inputFields, driver);
        }
        finally
        {
            // Disposal sits in finally, so the driver is released even when the handler throws.
            driver.Dispose();
        }
	}

	internal static Ply.Ply<ActionResult> BuildResult(Field[] inputFields, string response)
	{
		// Empty arrays, not nulls, stand for "no output names" and "no warnings".
		return new Ply.Ply<ActionResult>(new ActionResult(inputFields, Array.Empty<string>(), Array.Empty<Warning>(), null));
	}
}
