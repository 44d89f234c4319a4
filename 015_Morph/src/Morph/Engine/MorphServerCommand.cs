using System.Threading.Tasks;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Transformations;
using Morph.DataDrivers.Tableau;
using Morph.FSContracts;

namespace Morph.Engine
{
    public static class MorphServerCommand
    {
        // Execute a transformation that is an external process to the runtime server - in this case it is a command process
        // to the Tableau Server. Only name-able items to the engine are triggers (IDs).
        public static Field[] Run(EvaluationContext context, MorphServerCommandTransformation tran)
        {
            MorphServerDataConnector correctConn = tran.DataConnectorDefinition.GetDataConnector<MorphServerDataConnector>(context.cfg);
            MorphServerCommandDriver cmdDriver = new MorphServerCommandDriver(correctConn);

            Task asyncResult;
            switch (tran.CommandType)
            {
                case MorphServerCommandType.RunTriggerTask:
                    asyncResult = cmdDriver.RunTriggerTaskAsync(tran.CommandTriggerTask, context.CancellationToken);
                    break;
                default:
                    // Every command type other than a trigger task stops the run with an error.
                    asyncResult = Helper.systemfail<Task>(string.Format("Unknown command type '{0}'", tran.CommandType));
                    break;
            }

            // Await the response synchronously.
            FSharpAsync<Unit> awaited = FSharpAsync.AwaitTask(asyncResult);
            // A timeout of -1 waits without limit, so the step ends only when the task finishes,
            // faults, or the context token is cancelled.
            FSharpAsync.RunSynchronously(awaited, FSharpOption<int>.Some(-1), FSharpOption<System.Threading.CancellationToken>.Some(context.CancellationToken));
            // The command produces no data, so the first input's fields pass through unchanged.
            return tran.FirstInput.Dataset.Fields;
        }
    }
}
