/*
 * Raises an issue by turning the action's expression into text and passing it to a YouTrack
 * driver. This only works when the context's issue-tracking connector is a YouTrack connector. Any
 * other connector type throws NotSupportedException.
 */
using System;
using System.Threading.Tasks;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.Engine.Components;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Helper;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Jira;
using Morph.CSContracts.Expressions;

/// <summary>
/// Creates an issue in an issue tracking system.
/// e.g. the currently supported YouTrack system.
/// </summary>
internal static partial class RaiseIssueActions
{
    internal static async Task<ActionResult> ExecuteRaiseIssueAsync(EvaluationContext context, RaiseIssueAction action)
    {
        var issueTrackingConnector = context.RequireSomeIssueTrackingConnector();
        // The expression is evaluated before the connector type is checked, so it runs even when
        // the connector turns out to be unsupported.
        var issueNumTxt = await action.ValueExpression.EvaluateToTextAsync(context.Pipeline);
        var yConnector = issueTrackingConnector as YouTrackIssueTrackingConnector;
        if(yConnector != null)
        {
            // The driver is given a logger built from the context's plugin logger.
            DriverLogger logger = new DriverLogger(context.PluginLogger);
            var youTrackDriver = new YouTrackDriver(yConnector, logger);
            await youTrackDriver.ReportIssueAsync(issueNumTxt);
        } else {
            // The message names the connector's runtime type, which shows which unsupported system
            // was configured.
            throw new NotSupportedException("Issue tracking system '" + issueTrackingConnector.GetType().Name + "' is not supported");
        }

        return createActionResultWithSingleTextField();
    }
}
