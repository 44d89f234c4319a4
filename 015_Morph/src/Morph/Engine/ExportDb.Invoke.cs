// The Invoke bodies of the closures declared in ExportDb.cs.
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Database;
using Morph.DataDrivers.Database.DataReaders;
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
                var driver = new DatabaseExportDriver(((action).FirstInput).Dataset, options);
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
                TaskAwaiter awaiter = driver.RunUpdateAsync(((action).FirstInput).Dataset, action, context.Model.Parameters).GetAwaiter();
                return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter, Unit>(ref awaiter, new onPredicateUpdate(action, awaiter));
            }
        }

        partial class onPredicateUpdate
        {
            public override Ply.Ply<ActionResult> Invoke(Unit unit)
            {
                awt.GetResult();
                return getExportDbActionResult(((action).FirstInput).Dataset.Fields);
            }
        }

        partial class onDeleteDbRowsByKeysAction
        {
            /// <summary>
            /// Deletes the rows of the action's table whose keys match the first input (or, set so, do not); the input's fields pass through.
            /// </summary>
            public override Ply.Ply<ActionResult> Invoke(Unit unit)
            {
                DbDataConnectorBase connector = context.RequireConnector<DbDataConnectorBase>(action);
                var driver = new DatabaseDeleteRowsByKeysDriver(DataAccessorsFactory.CreateReader(connector), context.CancellationToken);
                TaskAwaiter awaiter = driver.RunDeleteAsync(action, context.Model.Parameters).GetAwaiter();
                return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter, Unit>(ref awaiter, new onDeleteDbRowsAction(action, awaiter));
            }
        }

        partial class onDeleteDbRowsAction
        {
            public override Ply.Ply<ActionResult> Invoke(Unit unit)
            {
                awt.GetResult();
                return getExportDbActionResult(((action).FirstInput).Dataset.Fields);
            }
        }

        partial class onSqlCommandAction
        {
            /// <summary>
            /// Runs the action's command on its connector (005 DatabaseCommandDriver); the fields it gives, if any, are the step's table.
            /// </summary>
            public override Ply.Ply<ActionResult> Invoke(Unit unit)
            {
                DataReaderBase dataReader = DataAccessorsFactory.CreateReader(context.RequireConnector<DbDataConnectorBase>(action));
                TaskAwaiter<Field[]> awaiter = DatabaseCommandDriver.RunCommandAsync(action, dataReader, context.Model.Parameters, context.CancellationToken).GetAwaiter();
                return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<Field[]>, Field[]>(ref awaiter, new onBulkSqlCommandAction(action, awaiter));
            }
        }

        partial class onBulkSqlCommandAction
        {
            public override Ply.Ply<ActionResult> Invoke(Unit unit)
            {
                return getSqlCommandActionResult(action, awt.GetResult());
            }
        }
    }
}
