/*
 * Computes column totals for PDF report tables from an action's output data. Calculate wraps the
 * first output's dataset in a ColumnTotalResolver and hands it to a ReportTableTotalsApplier,
 * which runs over each matching report table of the module's report. The applier passes only
 * totals that have an aggregation to the resolver, which looks up the named field and stores the
 * computed cell in the total's Result. All the work happens by side effect on the ColumnTotal
 * objects, and nothing is returned.
 */
using System;
using System.Collections.Generic;

using Morph.FSContracts.Translation;
using Morph.FSContracts;
using Morph.CSContracts;

using Microsoft.FSharp.Core;

using Microsoft.FSharp.Collections;

namespace Morph.Engine
{
    public static partial class Totals
    {
        /// <summary>
        /// Fills in the totals of the report tables in the action's module that show the action's table, from the
        /// first output's dataset. FirstOutput must be a MetaDataset, or the cast throws.
        /// </summary>
        public static void Calculate(Morph.CSContracts.Actions.ActionBase action)
        {
            Dataset dataset = action.FirstOutput.Dataset;
            // One resolver is built per call and reused for every total, so all matching tables
            // read the same dataset.
            FSharpFunc<Morph.CSContracts.PdfReporting.ColumnTotal, Unit> calcTotal = new Totals.ColumnTotalResolver(dataset);
            // Report tables that show a different table are left untouched and keep whatever
            // results they already had.
            List<Morph.CSContracts.PdfReporting.ReportTable> reportTables = action.Module.Report.ReportTables.FindAll(reportTable => reportTable.Table == action.Table);
            SeqModule.Iterate<Morph.CSContracts.PdfReporting.ReportTable>(new Totals.ReportTableTotalsApplier(calcTotal), reportTables);
        }

        [Serializable]
        internal sealed class ZeroAggregationFilter : FSharpFunc<Morph.CSContracts.PdfReporting.ColumnTotal, bool>
        {
            /// <summary>
            /// The filter holds no state, so a single shared instance serves every applier.
            /// </summary>
            internal static readonly Totals.ZeroAggregationFilter Instance = new Totals.ZeroAggregationFilter();

            internal ZeroAggregationFilter()
            {
            }

            public override bool Invoke(Morph.CSContracts.PdfReporting.ColumnTotal total)
            {
                // Totals set to Aggregation.None are skipped, so their Result is never overwritten
                // by this pass.
                return total.Aggregation != Aggregation.None;
            }
        }

        [Serializable]
        internal sealed class ReportTableTotalsApplier : FSharpFunc<Morph.CSContracts.PdfReporting.ReportTable, Unit>
        {
            public FSharpFunc<Morph.CSContracts.PdfReporting.ColumnTotal, Unit> calcTotal;

            internal ReportTableTotalsApplier(FSharpFunc<Morph.CSContracts.PdfReporting.ColumnTotal, Unit> calcTotal)
            {
                this.calcTotal = calcTotal;
            }

            public override Unit Invoke(Morph.CSContracts.PdfReporting.ReportTable reportTable)
            {
                FSharpFunc<Morph.CSContracts.PdfReporting.ColumnTotal, Unit> action = this.calcTotal;
                Morph.CSContracts.PdfReporting.ColumnTotalCollection columnTotals = reportTable.TableView.ColumnTotals;
                SeqModule.Iterate<Morph.CSContracts.PdfReporting.ColumnTotal>(action, SeqModule.Filter<Morph.CSContracts.PdfReporting.ColumnTotal>(Totals.ZeroAggregationFilter.Instance, columnTotals));
                return null;
            }
        }

        [Serializable]
        internal sealed class ColumnTotalResolver : FSharpFunc<Morph.CSContracts.PdfReporting.ColumnTotal, Unit>
        {
            public Dataset dataset;

            internal ColumnTotalResolver(Dataset dataset)
            {
                this.dataset = dataset;
            }

            public override Unit Invoke(Morph.CSContracts.PdfReporting.ColumnTotal total)
            {
                // An F# None option is represented as null, so a column name with no matching
                // field shows up here as a null option.
                FSharpOption<Field> field = this.dataset.FindField(total.ColumnName);
                Cell result;
                // A missing field and a field with no rows both yield Cell.Nothing instead of
                // calling calculateTotal.
                if (field != null && field.Value.Length > 0)
                {
                    result = Totals.calculateTotal(total, field.Value, null);
                }
                else
                {
                    result = Cell.Nothing;
                }
                total.Result = result;
                return null;
            }
        }
    }
}
