using System.Threading.Tasks;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.SlackBot;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;

internal static partial class SlackBotActionRunner
{
	/// <summary>
	/// Sends the message to its channel with the driver and, once Slack has answered, gives the input fields on.
	/// </summary>
	internal static async Task<ActionResult> handleSlackBotActionAsync(EvaluationContext context, SlackBotAction action, Field[] inputFields, SlackBotDriver driver)
	{
		string response = await driver.SendMessage(action, context.CancellationToken);
		return await Ply.TplPrimitives.runPlyAsTask(BuildResult(inputFields, response));
	}
}
