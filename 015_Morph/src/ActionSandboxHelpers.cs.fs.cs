/*
 * Runs two database-backed actions for the evaluation engine: importing a dataset through a SQL
 * query and selecting rows that match an input dataset. Each gets the action's database connector
 * from the context, wraps it in a reader from DataAccessorsFactory, runs a driver configured from
 * the action and model parameters, and builds an ActionResult from the resulting dataset's fields.
 * The import blocks on the driver's task. Row selection is returned as a Task built from a
 * closure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Ply;
using E = Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

using F = Morph.FSContracts;
using Morph.Engine;
using Morph.Engine.Email;
using Morph.Engine.Types;
using M = Morph.CSContracts;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Queries;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Database;
using Morph.DataDrivers.Database.DataReaders;
using Morph.CSContracts.Database;

[CompilationMapping(SourceConstructFlags.Module)]
internal static class DbImportActions
{
    /// <summary>
    /// Predicate object for SeqModule.ForAll, true when a select item has no sort order; the shared
    /// Instance avoids allocating one per call.
    /// </summary>
    [Serializable]
    internal sealed class UnsortedItemPredicate : FSharpFunc<SqlSelectItem, bool>
    {
        [DebuggerNonUserCode]
        internal UnsortedItemPredicate()
        {
        }

        internal static readonly UnsortedItemPredicate Instance = new UnsortedItemPredicate();

        public override bool Invoke(SqlSelectItem item)
        {
            return item.SortOrder == SqlSortOrder.NonSorted;
        }
    }

    /// <summary>
    /// ForAll returns true for an empty collection, so a query with no select items counts as
    /// unsorted.
    /// </summary>
    internal static bool AllUnsorted(SqlSelectItemCollection items)
    {
        return SeqModule.ForAll<SqlSelectItem>(UnsortedItemPredicate.Instance, items);
    }

    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static Morph.Engine.Types.ActionResult ImportFromSql(EvaluationContext context, ImportSqlAction action)
    {
        List<string> list = new List<string>();
        DbDataConnectorBase dbConnector = context.RequireConnector<DbDataConnectorBase>(action);
        DataReaderBase dataReaderBase = DataAccessorsFactory.CreateReader(dbConnector);
        DatabaseImportDriverOptions databaseImportDriverOptions = DatabaseImportDriverOptions.Create(action, context.Model.Project, context.Model.Parameters);
        DatabaseImportDriver databaseImportDriver = new DatabaseImportDriver(dataReaderBase, databaseImportDriverOptions);
        // The driver's Task is adapted to an F# async and run on the calling thread; a timeout of
        // -1 means wait without limit, and the context token is passed both to the driver and to
        // RunSynchronously.
        FSharpAsync<DbDataset> importAsync = FSharpAsync.AwaitTask<DbDataset>(databaseImportDriver.RunImportAsync(context.CancellationToken));
        DbDataset dataset = FSharpAsync.RunSynchronously<DbDataset>(importAsync, new FSharpOption<int>(-1), new FSharpOption<global::System.Threading.CancellationToken>(context.CancellationToken));
        Query query = databaseImportDriverOptions.Query;
        // When the options carry no query, the message check is skipped and the result has no
        // messages.
        if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Query>(query, null))
        {
            SqlQueryType queryType = databaseImportDriverOptions.Query.QueryType;
            if (queryType == SqlQueryType.Standard)
            {
                SqlQueryModel model = query.Model;
                // Example: a standard query with NoCondition, SelectAllRows false and every item
                // NonSorted adds the message; any sorted item, any where condition or
                // SelectAllRows true adds none.
                if (model.WhereConditionType == QueryConditionType.NoCondition && !model.SelectAllRows && AllUnsorted(model.SelectItems))
                {
                    list.Add(StringLookup.LookupString(-1667720460));
                }
            }
        }
        // The messages array holds zero or one entry; the warnings array is always empty.
        return new Morph.Engine.Types.ActionResult(action.NewFieldsWithFormat(dataset.Dataset.Fields), list.ToArray(), Array.Empty<E.Warning>(), null);
    }

    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static Task<Morph.Engine.Types.ActionResult> SelectDbRowsAsync(EvaluationContext context, SelectDbRowsAction action)
    {
        // Invoke does all its work synchronously, then wraps the finished result in a Ply.
        return TplPrimitives.runAsTask<Morph.Engine.Types.ActionResult>(new SelectDbRowsClosure(context, action));
    }

    [Serializable]
    internal sealed class SelectDbRowsClosure : FSharpFunc<Unit, Ply<Morph.Engine.Types.ActionResult>>
    {
        [DebuggerNonUserCode]
        internal SelectDbRowsClosure(EvaluationContext context, SelectDbRowsAction action)
        {
            this.Context = context;
            this.Action = action;
        }

        public override Ply<Morph.Engine.Types.ActionResult> Invoke(Unit unit)
        {
            DbDataConnectorBase dbConnector = this.Context.RequireConnector<DbDataConnectorBase>(this.Action);
            DataReaderBase dataReaderBase = DataAccessorsFactory.CreateReader(dbConnector);
            // FirstInput is cast to MetaDataset here and again for RunSelect; an input of another
            // type throws InvalidCastException.
            DatabaseSelectMatchingRowsOptions options = new DatabaseSelectMatchingRowsOptions(this.Action, this.Context.Model.Parameters, (MetaDataset)this.Action.FirstInput);
            DatabaseSelectMatchingRowsDriver databaseSelectMatchingRowsDriver = new DatabaseSelectMatchingRowsDriver(dataReaderBase, options);
            DbDataset dbDataset = databaseSelectMatchingRowsDriver.RunSelect(((MetaDataset)this.Action.FirstInput).Dataset, this.Context.CancellationToken);
            return new Ply<Morph.Engine.Types.ActionResult>(new Morph.Engine.Types.ActionResult(this.Action.NewFieldsWithFormat(dbDataset.Dataset.Fields), Array.Empty<string>(), Array.Empty<E.Warning>(), null));
        }

        /// <summary>
        /// Context and Action are set by the constructor and read by Invoke.
        /// </summary>
        public EvaluationContext Context;

        public SelectDbRowsAction Action;
    }
}
