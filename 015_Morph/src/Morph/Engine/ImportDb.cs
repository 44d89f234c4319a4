/*
 * Runs two kinds of database import actions and reports the fields they produce. For an SQL
 * import, it builds a connector, a reader and an import driver, runs the import to completion on
 * the calling thread, and adds a warning for some query-builder queries. For a row selection, the
 * work is wrapped in a function object and handed to Ply's runAsTask, which returns a Task. Both
 * paths build an ActionResult from the dataset's field list.
 */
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
        internal static bool AllItemsUnsorted(Morph.CSContracts.Queries.SqlSelectItemCollection items)
        {
            // Seq.forall is true for an empty collection. For example, sort orders None and None
            // give true, while None and any other order give false.
            return SeqModule.ForAll<Morph.CSContracts.Queries.SqlSelectItem>(IsUnsortedPredicate.Instance, items);
        }

        internal static ActionResult Run(EvaluationContext context, Morph.CSContracts.Actions.ImportSqlAction action)
        {
            // Collects warning texts and is passed to the result as an array, empty unless the
            // query check below adds one.
            List<string> warnings = new List<string>();
            Morph.CSContracts.Project project = context.Model.Project;
            DataConnectorCollection dataConnectorCollection = context.RunSessionConfig.SharedConnectorSet;
            DbDataConnectorBase dataConnector = action.DataConnectorDefinition.GetDataConnector<DbDataConnectorBase>(dataConnectorCollection, project.DataConnectors, context.Model.Parameters);
            DataReaderBase dataReaderBase = DataAccessorsFactory.CreateReader(dataConnector);
            DatabaseImportDriverOptions databaseImportDriverOptions = DatabaseImportDriverOptions.Create(action, project, context.Model.Parameters);
            DatabaseImportDriver databaseImportDriver = new DatabaseImportDriver(dataReaderBase, databaseImportDriverOptions);
            FSharpAsync<DbDataset> importAsync = FSharpAsync.AwaitTask<DbDataset>(databaseImportDriver.RunImportAsync(context.CancellationToken));
            // A timeout of -1 means no timeout, so this blocks until the import finishes or the
            // context's token cancels it.
            DbDataset dbDataset = FSharpAsync.RunSynchronously<DbDataset>(importAsync, FSharpOption<int>.Some(-1), FSharpOption<CancellationToken>.Some(context.CancellationToken));
            Morph.CSContracts.Queries.Query query = databaseImportDriverOptions.Query;

            // The null test comes first so the QueryType and Model accesses never run on a missing
            // query. The warning is added only for a query-builder query with no condition that
            // does not select all rows and has no sorted select item.
            if (query != null && query.QueryType == Morph.CSContracts.SqlQueryType.QueryBuilder && !query.IsConditionDefined && !query.Model.SelectAllRows && AllItemsUnsorted(query.Model.SelectItems))
            {
                warnings.Add(fp.cja(-1604453574));
            }

            // The new fields come from the imported dataset's fields. This path sets only the
            // string warnings; the Warning array is empty and the last argument is null.
            return new ActionResult(action.NewFields(dbDataset.Dataset.Fields), warnings.ToArray(), new Warning[0], null);
        }

        internal static Ply<ActionResult> CreateResult(Morph.CSContracts.Actions.SelectDbRowsAction action, DbDataset dataset)
        {
            // Wraps an already finished result with no warnings, so the returned Ply needs no
            // further waiting.
            return new Ply<ActionResult>(new ActionResult(action.NewFields(dataset.Dataset.Fields), new string[0], new Warning[0], null));
        }

        internal static Task<ActionResult> Run(EvaluationContext context, Morph.CSContracts.Actions.SelectDbRowsAction action)
        {
            // The closure captures the context and action; runAsTask invokes it and exposes its
            // Ply result as a Task.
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
        }
        [Serializable]
        internal sealed partial class SelectDbRowsContinuation : FSharpFunc<Unit, Ply<ActionResult>>
        {
            /// <summary>
            /// Pairs the action with the awaiter of a pending DbDataset task.
            /// </summary>
            public Morph.CSContracts.Actions.SelectDbRowsAction action;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public TaskAwaiter<DbDataset> awaiter;
            [DebuggerNonUserCode]
            internal SelectDbRowsContinuation(Morph.CSContracts.Actions.SelectDbRowsAction a, TaskAwaiter<DbDataset> b)
            {
                action = a;
                awaiter = b;
            }
        }
        [Serializable]
        internal sealed class IsUnsortedPredicate : FSharpFunc<Morph.CSContracts.Queries.SqlSelectItem, bool>
        {
            [DebuggerNonUserCode]
            internal IsUnsortedPredicate() { }

            /// <summary>
            /// The predicate holds no state, so this one shared instance serves every call to
            /// AllItemsUnsorted.
            /// </summary>
            internal static readonly IsUnsortedPredicate Instance = new IsUnsortedPredicate();

            public override bool Invoke(Morph.CSContracts.Queries.SqlSelectItem a)
            {
                // An item counts as unsorted only when its sort order is None.
                return a.SortOrder == Morph.CSContracts.SqlSortOrder.None;
            }
        }

    }
}
