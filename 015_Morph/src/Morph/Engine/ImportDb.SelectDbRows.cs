using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Database;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Queries;
using Morph.DataDrivers.Database;
using Morph.DataDrivers.Database.DataReaders;
using Morph.Engine.Types;
using ActionResult = Morph.Engine.Types.ActionResult;
using static Ply.TplPrimitives;
using Ply;

namespace Morph.Engine
{
    internal static partial class ImportDb
    {
        internal static Ply<ActionResult> CreateResult(Morph.CSContracts.Actions.SelectDbRowsAction action, DbDataset dataset)
        {
            // Wraps an already computed result so it can be returned from Ply code. This path
            // never adds warnings.
            return new Ply<ActionResult>(new ActionResult(action.NewFields(dataset.Dataset.Fields), new string[0], new Warning[0], null));
        }

        internal static Task<ActionResult> Run(EvaluationContext context, Morph.CSContracts.Actions.SelectDbRowsAction action)
        {
            // Runs the closure as a Ply task, so the work stays asynchronous instead of blocking
            // as the import action does.
            return runAsTask<ActionResult>(new SelectDbRowsClosure(context, action));
        }

        [Serializable]
        internal sealed partial class SelectDbRowsClosure : FSharpFunc<Unit, Ply<ActionResult>>
        {
            public EvaluationContext context;
            public Morph.CSContracts.Actions.SelectDbRowsAction action;
            [DebuggerNonUserCode]
            internal SelectDbRowsClosure(EvaluationContext a, Morph.CSContracts.Actions.SelectDbRowsAction b)
            {
                context = a;
                action = b;
            }

            /// <summary>
            /// Reads the rows of the action's table whose keys match the first input, as the other copy of this
            /// runner (DbImportActions.SelectDbRowsClosure) does: through the matching-rows driver, synchronously.
            /// </summary>
            public override Ply<ActionResult> Invoke(Unit unit)
            {
                DataReaderBase dataReader = DataAccessorsFactory.CreateReader(context.RequireConnector<DbDataConnectorBase>(action));
                MetaDataset input = (MetaDataset)action.FirstInput;
                var driver = new DatabaseSelectMatchingRowsDriver(dataReader, new DatabaseSelectMatchingRowsOptions(action, context.Model.Parameters, input));
                TaskAwaiter<DbDataset> awaiter = Task.FromResult(driver.RunSelect(input.Dataset, context.CancellationToken)).GetAwaiter();
                return Binder<ActionResult>.Await<TaskAwaiter<DbDataset>, DbDataset>(ref awaiter, new SelectDbRowsContinuation(action, awaiter));
            }
        }
        [Serializable]
        internal sealed partial class SelectDbRowsContinuation : FSharpFunc<Unit, Ply<ActionResult>>
        {
            public Morph.CSContracts.Actions.SelectDbRowsAction action;
            /// <summary>
            /// Hidden from the debugger display because an awaiter has no useful state to inspect.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public TaskAwaiter<DbDataset> awaiter;
            [DebuggerNonUserCode]
            internal SelectDbRowsContinuation(Morph.CSContracts.Actions.SelectDbRowsAction a, TaskAwaiter<DbDataset> b)
            {
                action = a;
                awaiter = b;
            }

            public override Ply<ActionResult> Invoke(Unit unit)
            {
                return CreateResult(action, awaiter.GetResult());
            }
        }
    }
}
