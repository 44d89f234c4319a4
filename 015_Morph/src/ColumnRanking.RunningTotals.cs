// The running-total builder that AddRunningTotalField calls, put together from the steps that
// ColumnRanking.cs declares (RankingChoice and its closures).
using System;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.FSContracts;
using RunningTotalAction = Morph.CSContracts.Actions.RunningTotalAction;
using ActionBase = Morph.CSContracts.Actions.ActionBase;

static partial class ColumnRanking
{
    /// <summary>
    /// Builds the new column of the running-total action and appends it to the fields. The rows are
    /// taken in their order, in one run over the table or, with ResetInsideGroups, one run per
    /// group of the group columns. Rank and rank descending rank the target column's values
    /// (every row ranks 1 on a constant column); count counts the target cells that are neither
    /// empty nor errors; cumulative sum adds its numbers; cumulative percent gives each row's share
    /// of the group total.
    /// </summary>
    internal static Field[] BuildRunningTotalFields(RunningTotalAction action, int rowCount, Field[] fields, CancellationToken token, Unit unit)
    {
        Field target = Morph.DataServices.DatasetModule.TrySelectField(action.TargetColumnName, fields);
        RankingChoice choice = SelectRunningTotalStep(action, target, token);
        int[][] groups;
        if (action.ResetInsideGroups)
        {
            Field[] groupFields = Morph.DataServices.DatasetModule.SelectFields(action.GroupColumns, fields);
            groups = Morph.DataServices.RowGrouping.groupFields(rowCount, token, groupFields);
        }
        else
        {
            groups = new[] { Enumerable.Range(0, rowCount).ToArray() };
        }
        ColumnBase column;
        switch (choice)
        {
            case RankingChoice.DecimalStepCase decimalStep:
            {
                var totals = new Nullable<decimal>[rowCount];
                FSharpFunc<int[], Unit> step = decimalStep.DecimalStep.Invoke(totals);
                foreach (int[] rows in groups)
                {
                    token.ThrowIfCancellationRequested();
                    step.Invoke(rows);
                }
                column = new UncompressedColumn(totals.Select(t => t.HasValue ? Cell.NewNumber(t.Value) : Cell.Nothing).ToArray());
                break;
            }
            case RankingChoice.IntStepCase intStep:
            {
                var totals = new Nullable<int>[rowCount];
                FSharpFunc<int[], Unit> step = intStep.IntStep.Invoke(totals);
                foreach (int[] rows in groups)
                {
                    token.ThrowIfCancellationRequested();
                    step.Invoke(rows);
                }
                column = new UncompressedColumn(totals.Select(t => t.HasValue ? Cell.NewNumber(t.Value) : Cell.Nothing).ToArray());
                break;
            }
            case RankingChoice.FieldStepCase cellStep:
            {
                Cell[] cells = ArrayModule.Create(rowCount, Cell.Nothing);
                FSharpFunc<int[], Unit> step = cellStep.CellStep.Invoke(cells);
                foreach (int[] rows in groups)
                {
                    token.ThrowIfCancellationRequested();
                    step.Invoke(rows);
                }
                column = new UncompressedColumn(cells);
                break;
            }
            default:
                return Helper.systemfail<Field[]>("Unexpected running total mode");
        }
        int? optionalInt = null;
        ColumnFormat? columnFormat = null;
        return Morph.DataServices.DatasetModule.AppendField(action.NewField(action.NewColumnName, column, null, optionalInt, columnFormat), fields);
    }

    /// <summary>
    /// The step of the action's mode over the target field.
    /// </summary>
    internal static RankingChoice SelectRunningTotalStep(RunningTotalAction action, Field target, CancellationToken token)
    {
        switch (action.Mode)
        {
            case RunningTotalMode.Rank:
            case RunningTotalMode.RankDescending:
            {
                ColumnBase compressed = Compression.compressColumn(true, token, target.Column);
                if (compressed is CompressedColumn vocabularyColumn)
                {
                    FSharpFunc<Nullable<int>[], FSharpFunc<int[], Unit>> plan = action.Mode == RunningTotalMode.Rank
                        ? new BoundRankingPlan(action, vocabularyColumn)
                        : new RankingPlan(action, vocabularyColumn);
                    return new RankingChoice.IntStepCase(plan);
                }
                return new RankingChoice.IntStepCase(MarkSelectedRowsFactory.Instance);
            }
            case RunningTotalMode.Count:
                return new RankingChoice.IntStepCase(new IntAccumulatorFactory(target,
                    (count, cell) => cell.IsNothing || cell.IsError ? count : (count ?? 0) + 1));
            case RunningTotalMode.CumulativeSum:
                return new RankingChoice.DecimalStepCase(new DecimalAccumulatorFactory(target,
                    (sum, cell) => cell is Cell.Number number ? (sum ?? 0m) + number.Item : sum));
            case RunningTotalMode.CumulativePercent:
            {
                FSharpFunc<Cell[], FSharpFunc<int[], Unit>> assign = new FieldAssignClosure(target);
                return new RankingChoice.FieldStepCase(assign);
            }
            default:
                return RankingChoice.Default;
        }
    }
}
