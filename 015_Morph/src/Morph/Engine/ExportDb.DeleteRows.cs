using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;
using Morph.DataDrivers.Database;
using Morph.DataDrivers.Database.DataReaders;
using Morph.Engine.Types;
using Morph.FSContracts;
using MetaDataset = Morph.CSContracts.MetaDataset;

namespace Morph.Engine
{
    internal static partial class ExportDb
    {
        /// <summary>
        /// Runs the delete-by-keys step.
        /// </summary>
        internal static Task<ActionResult> deleteDbRowsByKeysCSharpTask(EvaluationContext context, DeleteDbRowsByKeysAction action)
        {
            FSharpFunc<Unit, Ply.Ply<ActionResult>> plyAction = new onDeleteDbRowsByKeysAction(context, action);
            ValueTask<ActionResult> vt = Ply.TplPrimitives.run(plyAction);
            if (vt.IsCompletedSuccessfully) {
                Task<ActionResult> completedTask = Task.FromResult(vt.Result);
                return completedTask; 
            }
            else {
                return vt.AsTask();
            }
        }

        /// <summary>
        /// Closure for the delete-by-keys step.
        /// </summary>
        [Serializable]
        internal sealed class onDeleteDbRowsByKeysAction :
            FSharpFunc<Unit, Ply.Ply<ActionResult>>
        {
            public EvaluationContext context;
            public DeleteDbRowsByKeysAction action;

            [DebuggerNonUserCode()]
            internal onDeleteDbRowsByKeysAction(EvaluationContext context, DeleteDbRowsByKeysAction action)
            {
                this.context = context;
                this.action = action;
            }

            /// <summary>
            /// Deletes the rows of the action's table whose keys match the first input (or, set so, do not); the input's fields pass through.
            /// </summary>
            public override Ply.Ply<ActionResult> Invoke(Unit unit)
            {
                DbDataConnectorBase connector = context.RequireConnector<DbDataConnectorBase>(action);
                var driver = new DatabaseDeleteRowsByKeysDriver(DataAccessorsFactory.CreateReader(connector), context.CancellationToken);
                System.Runtime.CompilerServices.TaskAwaiter awaiter = driver.RunDeleteAsync(action, context.Model.Parameters).GetAwaiter();
                return Ply.TplPrimitives.Binder<ActionResult>.Await<System.Runtime.CompilerServices.TaskAwaiter, Unit>(ref awaiter, new onDeleteDbRowsAction(action, awaiter));
            }
        }

        /// <summary>
        /// Continuation after the delete-by-keys task, which has no result value.
        /// </summary>
        [Serializable]
        internal sealed class onDeleteDbRowsAction :
            FSharpFunc<Unit, Ply.Ply<ActionResult>>
        {
            public DeleteDbRowsByKeysAction action;
            public System.Runtime.CompilerServices.TaskAwaiter awt;

            [DebuggerNonUserCode()]
            internal onDeleteDbRowsAction(DeleteDbRowsByKeysAction action, System.Runtime.CompilerServices.TaskAwaiter awt)
            {
                this.action = action;
                this.awt = awt;
            }

            public override Ply.Ply<ActionResult> Invoke(Unit unit)
            {
                awt.GetResult();
                return getExportDbActionResult(((MetaDataset)((ActionBase)action).FirstInput).Dataset.Fields);
            }
        }
    }
}
