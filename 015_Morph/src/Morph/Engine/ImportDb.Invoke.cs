// The Invoke bodies of the select-rows-by-keys closures declared in ImportDb.cs.
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Database;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Database;
using Morph.DataDrivers.Database.DataReaders;
using ActionResult = Morph.Engine.Types.ActionResult;
using MetaDataset = Morph.CSContracts.MetaDataset;
using static Ply.TplPrimitives;
using Ply;

namespace Morph.Engine
{
    internal static partial class ImportDb
    {
        partial class SelectDbRowsClosure
        {
            /// <summary>
            /// Reads the rows of the action's table whose keys match the first input, as the other copy of this
            /// runner (DbImportActions.SelectDbRowsClosure) does: through the matching-rows driver, synchronously.
            /// </summary>
            public override Ply<ActionResult> Invoke(Unit unit)
            {
                DataReaderBase dataReader = DataAccessorsFactory.CreateReader(context.RequireConnector<DbDataConnectorBase>(action));
                MetaDataset input = action.FirstInput;
                var driver = new DatabaseSelectMatchingRowsDriver(dataReader, new DatabaseSelectMatchingRowsOptions(action, context.Model.Parameters, input));
                TaskAwaiter<DbDataset> awaiter = Task.FromResult(driver.RunSelect(input.Dataset, context.CancellationToken)).GetAwaiter();
                return Binder<ActionResult>.Await<TaskAwaiter<DbDataset>, DbDataset>(ref awaiter, new SelectDbRowsContinuation(action, awaiter));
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
