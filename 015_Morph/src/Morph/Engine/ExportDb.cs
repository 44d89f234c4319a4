/*
 * Exposes the database write actions as Task-returning entry points: SQL command, export, update,
 * delete by keys and delete on a condition. Each *Task method wraps a function object holding the
 * context and action and runs it with Ply.TplPrimitives.run. It returns Task.FromResult when the
 * work finished synchronously and AsTask otherwise, which also carries any fault. The result
 * helpers build ActionResults with no messages, no warnings and no disposal. onDeleteDbRows
 * instead runs synchronously and returns the input's field list. The nested classes hold a context
 * and action, or an action and an awaiter, for those steps.
 */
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
        /// Builds the SQL command result. Given output fields go through action.NewFields; null
        /// means the first input's fields are reused unchanged.
        /// </summary>
        internal static Ply.Ply<ActionResult> getSqlCommandActionResult(SqlCommandAction action, Field[] outputFields)
        {
            Field[] newOutputFields;
            // An empty array is not null, so it still goes through NewFields.
            if (outputFields != null)
                newOutputFields = action.NewFields(outputFields);
            else
                newOutputFields = ((action).FirstInput).Dataset.Fields;
            // The null disposal means no cleanup callback is attached, unlike the exclusive-access
            // result.
            return new Ply.Ply<ActionResult>(new ActionResult(newOutputFields, new string[0], new Warning[0], null));
        }

        /// <summary>
        /// Same run-then-convert pattern as the other *Task entry points; a faulted run surfaces
        /// through AsTask.
        /// </summary>
        internal static Task<ActionResult> sqlCommandTask(EvaluationContext context, SqlCommandAction action)
        {
            FSharpFunc<Unit, Ply.Ply<ActionResult>> fromSqlCommand;
            fromSqlCommand = new onSqlCommandAction(context, action);
            ValueTask<ActionResult> vt = Ply.TplPrimitives.run<ActionResult>(fromSqlCommand);
            if (vt.IsCompletedSuccessfully) {
                return Task.FromResult(vt.Result);
            }
            else {
                return vt.AsTask();
            }
        }

        /// <summary>
        /// Wraps the given fields as they are into a finished export result.
        /// </summary>
        internal static Ply.Ply<ActionResult> getExportDbActionResult(Field[] fields)
        {
            return new Ply.Ply<ActionResult>(new ActionResult(fields, new string[0], new Warning[0], null));
        }

        /// <summary>
        /// Export entry point; it differs from its siblings only in the function object it runs.
        /// </summary>
        internal static Task<ActionResult> exportDbCSharpTask(EvaluationContext context, ExportDbAction action)
        {
            FSharpFunc<Unit, Ply.Ply<ActionResult>> plyAction = new onExportDbAction(context, action);
            ValueTask<ActionResult> vt = Ply.TplPrimitives.run<ActionResult>(plyAction);
            if (vt.IsCompletedSuccessfully) {
                return Task.FromResult(vt.Result);
            }
            else {
                return vt.AsTask();
            }
        }

        /// <summary>
        /// Update entry point, using the same synchronous-or-AsTask conversion.
        /// </summary>
        internal static Task<ActionResult> updateDbCSharpTask(EvaluationContext context, UpdateDbAction action)
        {
            FSharpFunc<Unit, Ply.Ply<ActionResult>> plyAction2 = new onUpdateDbAction(context, action);
            ValueTask<ActionResult> vt = Ply.TplPrimitives.run(plyAction2);
            if (vt.IsCompletedSuccessfully) {
                return Task.FromResult(vt.Result);
            }
            else {
                return vt.AsTask();
            }
        }

        /// <summary>
        /// Delete-by-keys entry point, using the same conversion.
        /// </summary>
        internal static Task<ActionResult> deleteDbRowsByKeysCSharpTask(EvaluationContext context, DeleteDbRowsByKeysAction action)
        {
            FSharpFunc<Unit, Ply.Ply<ActionResult>> plyAction = new onDeleteDbRowsByKeysAction(context, action);
            ValueTask<ActionResult> vt = Ply.TplPrimitives.run(plyAction);
            if (vt.IsCompletedSuccessfully) {
                return Task.FromResult(vt.Result);
            }
            else {
                return vt.AsTask();
            }
        }

        /// <summary>
        /// Runs a conditional delete and blocks until RunDelete returns; it does not go through the
        /// Ply runner like the other entry points.
        /// </summary>
        internal static Field[] onDeleteDbRows(EvaluationContext context, DeleteDbRowsAction action)
        {
            // The generic call requires the action's connector to be a database connector.
            DbDataConnectorBase dataConnector = context.GetDataConnector<DbDataConnectorBase>(action);
            DataReaderBase dataReader = DataAccessorsFactory.CreateReader(dataConnector);
            // The run's cancellation token and the model's parameters (for the condition) are passed
            // as the built driver takes them.
            DatabaseDeleteRowsOnConditionDriver conditionDriver = new DatabaseDeleteRowsOnConditionDriver(dataReader, context.CancellationToken);
            conditionDriver.RunDelete(action, context.Model.Parameters, (action).FirstInput);
            // Returns the first input's field list unchanged, so the step's output schema matches
            // its input.
            return ((action).FirstInput).Dataset.Fields;
        }

        [Serializable]
        internal sealed partial class onDeleteDbRowsByKeysAction :
            FSharpFunc<Unit, Ply.Ply<ActionResult>>
        {
            /// <summary>
            /// Context and action for the delete-by-keys run.
            /// </summary>
            public EvaluationContext context;
            public DeleteDbRowsByKeysAction action;

            [DebuggerNonUserCode()]
            internal onDeleteDbRowsByKeysAction(EvaluationContext context, DeleteDbRowsByKeysAction action)
            {
                this.context = context;
                this.action = action;
            }
        }

        [Serializable]
        internal sealed partial class onDeleteDbRowsAction :
            FSharpFunc<Unit, Ply.Ply<ActionResult>>
        {
            /// <summary>
            /// Holds a DeleteDbRowsByKeysAction and an awaiter for a task that yields no value.
            /// </summary>
            public DeleteDbRowsByKeysAction action;
            public System.Runtime.CompilerServices.TaskAwaiter awt;

            [DebuggerNonUserCode()]
            internal onDeleteDbRowsAction(DeleteDbRowsByKeysAction action, System.Runtime.CompilerServices.TaskAwaiter awt)
            {
                this.action = action;
                this.awt = awt;
            }
        }

        [Serializable]
        internal sealed partial class onSqlCommandAction :
            FSharpFunc<Unit, Ply.Ply<ActionResult>>
        {
            /// <summary>
            /// Context and action for the SQL command run.
            /// </summary>
            public EvaluationContext context;
            public SqlCommandAction action;

            [DebuggerNonUserCode()]
            internal onSqlCommandAction(EvaluationContext context, SqlCommandAction action)
            {
                this.context = context;
                this.action = action;
            }
        }
        

        [Serializable]
        internal sealed partial class onBulkSqlCommandAction :
            FSharpFunc<Unit, Ply.Ply<ActionResult>>
        {
            /// <summary>
            /// Pairs the action with an awaiter yielding Field[], the two inputs
            /// getSqlCommandActionResult takes.
            /// </summary>
            public SqlCommandAction action;
            public System.Runtime.CompilerServices.TaskAwaiter<Field[]> awt;

            [DebuggerNonUserCode()]
            internal onBulkSqlCommandAction(SqlCommandAction action, System.Runtime.CompilerServices.TaskAwaiter<Field[]> awt)
            {
                this.action = action;
                this.awt = awt;
            }
        }

        [Serializable]
        internal sealed partial class onExportDbAction :
            FSharpFunc<Unit, Ply.Ply<ActionResult>>
        {
            /// <summary>
            /// Context and action for the export run.
            /// </summary>
            public EvaluationContext context;
            public ExportDbAction action;

            [DebuggerNonUserCode()]
            internal onExportDbAction(EvaluationContext context, ExportDbAction action)
            {
                this.context = context;
                this.action = action;
            }
        }


        [Serializable]
        internal sealed partial class ExportDbAwaitTransferFields :
            FSharpFunc<Unit, Ply.Ply<ActionResult>>
        {
            /// <summary>
            /// Awaiter yielding Field[], the input getExportDbActionResult wraps.
            /// </summary>
            public System.Runtime.CompilerServices.TaskAwaiter<Field[]> awt;

            [DebuggerNonUserCode()]
            internal ExportDbAwaitTransferFields(System.Runtime.CompilerServices.TaskAwaiter<Field[]> awt)
            {
                this.awt = awt;
            }
        }

        [Serializable]
        internal sealed partial class onUpdateDbAction :
            FSharpFunc<Unit, Ply.Ply<ActionResult>>
        {
            /// <summary>
            /// Context and action for the update run.
            /// </summary>
            public EvaluationContext context;
            public UpdateDbAction action;

            [DebuggerNonUserCode()]
            internal onUpdateDbAction(EvaluationContext context, UpdateDbAction action)
            {
                this.context = context;
                this.action = action;
            }
        }

        [Serializable]
        internal sealed partial class onPredicateUpdate :
            FSharpFunc<Unit, Ply.Ply<ActionResult>>
        {
            /// <summary>
            /// Holds the update action and an awaiter for a task that yields no value.
            /// </summary>
            public UpdateDbAction action;
            public System.Runtime.CompilerServices.TaskAwaiter awt;

            [DebuggerNonUserCode()]
            internal onPredicateUpdate(UpdateDbAction action, System.Runtime.CompilerServices.TaskAwaiter awt)
            {
                this.action = action;
                this.awt = awt;
            }
        }
    }
}
