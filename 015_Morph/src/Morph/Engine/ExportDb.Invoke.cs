// The Invoke bodies of the export and update closures declared in ExportDb.cs.
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Database;
using Morph.FSContracts;
using ActionResult = Morph.Engine.Types.ActionResult;
using MetaDataset = Morph.CSContracts.MetaDataset;

namespace Morph.Engine
{
    internal static partial class ExportDb
    {
        partial class onExportDbAction
        {
            /// <summary>
            /// Exports the first input to the action's table; the result holds the fields the export gives back.
            /// </summary>
            public override Ply.Ply<ActionResult> Invoke(Unit unit)
            {
                DbDataConnectorBase connector = context.RequireConnector<DbDataConnectorBase>(action);
                var options = new DatabaseExportDriverOptions(action, connector, context.Model.Parameters);
                var driver = new DatabaseExportDriver(((MetaDataset)((ActionBase)action).FirstInput).Dataset, options);
                TaskAwaiter<Field[]> awaiter = driver.RunExportAsync(context.CancellationToken).GetAwaiter();
                return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<Field[]>, Field[]>(ref awaiter, new ExportDbAwaitTransferFields(awaiter));
            }
        }

        partial class ExportDbAwaitTransferFields
        {
            public override Ply.Ply<ActionResult> Invoke(Unit unit)
            {
                return getExportDbActionResult(awt.GetResult());
            }
        }

        partial class onUpdateDbAction
        {
            /// <summary>
            /// Updates the rows of the action's table that match the first input; the input's fields pass through.
            /// </summary>
            public override Ply.Ply<ActionResult> Invoke(Unit unit)
            {
                DbDataConnectorBase connector = context.RequireConnector<DbDataConnectorBase>(action);
                var driver = new DatabaseUpdateTableDriver(DataAccessorsFactory.CreateReader(connector), context.CancellationToken);
                TaskAwaiter awaiter = driver.RunUpdateAsync(((MetaDataset)((ActionBase)action).FirstInput).Dataset, action, context.Model.Parameters).GetAwaiter();
                return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter, Unit>(ref awaiter, new onPredicateUpdate(action, awaiter));
            }
        }

        partial class onPredicateUpdate
        {
            public override Ply.Ply<ActionResult> Invoke(Unit unit)
            {
                awt.GetResult();
                return getExportDbActionResult(((MetaDataset)((ActionBase)action).FirstInput).Dataset.Fields);
            }
        }
    }
}
