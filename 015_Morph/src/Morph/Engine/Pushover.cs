using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.Engine.Types;
using Morph.FSContracts;
using Microsoft.FSharp.Core;
using System.Threading.Tasks;

namespace Morph.Engine
{
    internal static partial class Pushover
    {
        internal static Ply.Ply<ActionResult> EmptyResult(Field[] fields, string reason)
        {
            // An empty result has no strings and no warnings, and is returned as an
            // already-completed Ply.
            return new Ply.Ply<ActionResult>(new ActionResult(fields, new string[] { },
                new Warning[] { }, null));
        }

        internal static async Task<ActionResult> EvaluateSendPushoverMessageAction(EvaluationContext context,
            SendPushoverMessageAction action)
        {
            var properties = action.Properties;
            var fields = properties.Item2;
            var length = properties.Item3;
            
            var parameters = action.Module.Parameters;
            var input = action.FirstInput;

            // The connector is resolved from the job's data sources, the model's connectors and
            // the module parameters, so parameter values can shape the connection.
            var disposable = new Morph.DataDrivers.Pushover.PushoverDriver(action
                .DataConnectorDefinition.GetDataConnector<PushoverDataConnector>(context.Jobs.DataSources,
                    context.Model.DataConnectors, parameters));

            try
            {
                // The await must stay inside the try. Without it, the finally would dispose the
                // driver as soon as the task was handed back, while sending was still running.
                // With it, disposal waits until sending finishes or fails.
                return await Ply.TplPrimitives.runAsTask(FSharpFunc<Unit, Ply.Ply<ActionResult>>.FromConverter(
                    _ => EvaluateSendPushoverMessageAction(context, action, length, fields, parameters, input, disposable)));
            }
            finally
            {
                // Runs on success, on exception and on cancellation, so the driver is always
                // disposed once sending ends.
                disposable.Dispose();
            }
        }
    }
}
