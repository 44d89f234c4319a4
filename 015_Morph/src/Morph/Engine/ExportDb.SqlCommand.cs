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
        /// Without output fields from the command, the input fields pass through unchanged. With
        /// them, the action derives its new fields from them.
        /// </summary>
        internal static Ply.Ply<ActionResult> getSqlCommandActionResult(SqlCommandAction action, Field[] outputFields)
        {
            Field[] newOutputFields;
            if (outputFields != null)
                newOutputFields = ((ActionBase)action).NewFields(outputFields);
            else
                newOutputFields = ((MetaDataset)((ActionBase)action).FirstInput).Dataset.Fields;
            return new Ply.Ply<ActionResult>(new ActionResult(newOutputFields, new string[0], new Warning[0], null));
        }

        /// <summary>
        /// Runs the SQL command step. A synchronous finish is returned through Task.FromResult so
        /// AsTask does not allocate.
        /// </summary>
        internal static Task<ActionResult> sqlCommandTask(EvaluationContext context, SqlCommandAction action)
        {
            FSharpFunc<Unit, Ply.Ply<ActionResult>> fromSqlCommand;
            fromSqlCommand = new onSqlCommandAction(context, action);
            ValueTask<ActionResult> vt = Ply.TplPrimitives.run<ActionResult>(fromSqlCommand);
            if (vt.IsCompletedSuccessfully) {
                Task<ActionResult> completedTask = Task.FromResult(vt.Result);
                return completedTask;
            }
            else {
                return vt.AsTask();
            }
        }

        /// <summary>
        /// Closure for the SQL command step.
        /// </summary>
        [Serializable]
        internal sealed class onSqlCommandAction :
            FSharpFunc<Unit, Ply.Ply<ActionResult>>
        {
            public EvaluationContext context;
            public SqlCommandAction action;

            [DebuggerNonUserCode()]
            internal onSqlCommandAction(EvaluationContext context, SqlCommandAction action)
            {
                this.context = context;
                this.action = action;
            }

            /// <summary>
            /// Runs the action's command on its connector (005 DatabaseCommandDriver); the fields it gives, if any, are the step's table.
            /// </summary>
            public override Ply.Ply<ActionResult> Invoke(Unit unit)
            {
                DataReaderBase dataReader = DataAccessorsFactory.CreateReader(context.RequireConnector<DbDataConnectorBase>(action));
                System.Runtime.CompilerServices.TaskAwaiter<Field[]> awaiter = DatabaseCommandDriver.RunCommandAsync(action, dataReader, context.Model.Parameters, context.CancellationToken).GetAwaiter();
                return Ply.TplPrimitives.Binder<ActionResult>.Await<System.Runtime.CompilerServices.TaskAwaiter<Field[]>, Field[]>(ref awaiter, new onBulkSqlCommandAction(action, awaiter));
            }
        }
        

        /// <summary>
        /// Continuation that receives the output fields from the SQL command.
        /// </summary>
        [Serializable]
        internal sealed class onBulkSqlCommandAction :
            FSharpFunc<Unit, Ply.Ply<ActionResult>>
        {
            public SqlCommandAction action;
            public System.Runtime.CompilerServices.TaskAwaiter<Field[]> awt;

            [DebuggerNonUserCode()]
            internal onBulkSqlCommandAction(SqlCommandAction action, System.Runtime.CompilerServices.TaskAwaiter<Field[]> awt)
            {
                this.action = action;
                this.awt = awt;
            }

            public override Ply.Ply<ActionResult> Invoke(Unit unit)
            {
                return getSqlCommandActionResult(action, awt.GetResult());
            }
        }
    }
}
