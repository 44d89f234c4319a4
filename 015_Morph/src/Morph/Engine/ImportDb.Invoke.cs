// The Invoke bodies of the closures declared in ImportDb.cs.
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Database;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Database;
using Morph.DataDrivers.Database.DataReaders;
using Morph.Engine.Types;
using Ply;
using ActionResult = Morph.Engine.Types.ActionResult;

namespace Morph.Engine
{
    internal static partial class ImportDb
    {
        partial class SelectDbRowsClosure
        {
            /// <summary>
            /// Selects the table's rows whose keys match the input's, through a reader on the action's
            /// database connector; the result is built once the rows arrive.
            /// </summary>
            public override Ply<ActionResult> Invoke(Unit unit)
            {
                DbDataConnectorBase connector = context.RequireConnector<DbDataConnectorBase>(action);
                DataReaderBase reader = DataAccessorsFactory.CreateReader(connector);
                var driver = new DatabaseSelectRowsByKeysDriver(reader, context.CancellationToken);
                TaskAwaiter<DbDataset> selectAwaiter = driver.RunSelectAsync(action, context.Model.Parameters).GetAwaiter();
                return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<DbDataset>, DbDataset>(ref selectAwaiter, new SelectDbRowsContinuation(action, selectAwaiter));
            }
        }

        partial class SelectDbRowsContinuation
        {
            public override Ply<ActionResult> Invoke(Unit unit)
            {
                return CreateResult(action, awaiter.GetResult());
            }
        }
    }
}
