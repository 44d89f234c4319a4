// The Invoke bodies of the Tableau export closures declared in ExportActions.Tableau.cs.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Tableau;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using Ply;
using ColumnType = Morph.DataServices.ColumnType;

internal static partial class ExportActions
{
    partial class TableauExportClosure
    {
        /// <summary>
        /// Takes the input columns the action lists (in the input's order, each with its listed type) into the
        /// driver; a file export runs at once, a server export is awaited.
        /// </summary>
        public override Ply<ActionResult> Invoke(Unit unit)
        {
            var fields = new List<Field>();
            var types = new List<ColumnType>();
            var toExportColumn = new FieldToExportColumn(Action);
            foreach (Field field in Action.FirstInput.Dataset.Fields)
            {
                FSharpOption<ExportColumn> column = toExportColumn.Invoke(field);
                if (column != null)
                {
                    fields.Add(field);
                    types.Add(column.Value.Type);
                }
            }
            var driver = new TableauExportDriver(new Dataset(fields.ToArray()), types.ToArray(), Context.CancellationToken);
            if (Action.Mode == TableauExportMode.File)
            {
                return new TableauExportThunk(Context, Action, driver).Invoke(null);
            }
            TaskAwaiter<ActionResult> awaiter = TplPrimitives.runAsTask<ActionResult>(new TableauExportStarter(Context, Action, driver)).GetAwaiter();
            return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<ActionResult>, ActionResult>(ref awaiter, new ActionResultAwaiter(awaiter));
        }
    }

    partial class TableauExportStarter
    {
        /// <summary>
        /// Publishes to the server of the action's connector, with the data source description evaluated (its
        /// warnings become the step's).
        /// </summary>
        public override Ply<ActionResult> Invoke(Unit unit)
        {
            TableauDataConnectorBase connector = Context.RequireConnector<TableauDataConnectorBase>(Action);
            Tuple<string, string[]> about = Morph.Engine.TypifiedExpression.evaluateOrFail(Action, Action.About, Context.Model);
            var options = new TableauExportDriverServerOptions(connector, Action, Context.Model.Parameters, about.Item1);
            TaskAwaiter awaiter = Driver.ExportToServer(options).GetAwaiter();
            return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter, Unit>(ref awaiter, new TableauAwaitContinuation(Action, about.Item2, awaiter));
        }
    }

    partial class TableauAwaitContinuation
    {
        public override Ply<ActionResult> Invoke(Unit unit)
        {
            Awaiter.GetResult();
            return BuildTableauResult(Action, Values, null);
        }
    }

    partial class ActionResultAwaiter
    {
        public override Ply<ActionResult> Invoke(Unit unit)
        {
            return new Ply<ActionResult>(Awaiter.GetResult());
        }
    }
}
