/*
 * Adds generated numbering columns in front of an action's input fields: a group number per
 * distinct key, a row counter that can restart every N rows with an optional repetition count, a
 * counter within each group, and a fresh GUID text per row. Each builder makes a compressed column
 * from a vocabulary of cells and a per-row vector of indices into it, with slot 0 set to
 * Cell.Nothing and values starting at index 1. Zero input rows give ConstantColumn.empty, and
 * cases where every row holds 1 use a constant column instead. Row enumeration enters through
 * queryActionEnumerateRows2, which picks the grouped or ungrouped builder. Long loops check the
 * evaluation's cancellation token.
 */
using System;
using System.Threading;

using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.FSContracts;
using RowGrouping = Morph.DataServices.RowGrouping;

namespace Morph.Engine
{
    internal static class Enumerate
    {
        /// <summary>
        /// Numbers each group of rows from RowGrouping.groupColumns. The groups are sorted by the
        /// first row index each one lists, so numbering follows that order. For example, groups
        /// [[1],[0,2]] sort to [[0,2],[1]], which gives the row vector [1,2,1].
        /// </summary>
        internal static Field[] queryActionEnumerateGroups(EvaluationContext ctx, EnumerateGroupsAction action)
        {
            var properties = action.Properties;
            Field[] inputFields = properties.Item2;
            int totalRows = properties.Item3;
            CancellationToken cancellationToken = ctx.CancellationToken;
            CompressedColumn[] compressedColumns = FieldModule.selectCompressedColumns(DatasetModule.TrySelectFields(action.ColumnNames, inputFields));

            ColumnBase col;
            if (totalRows == 0)
            {
                col = ConstantColumn.empty;
            }
            else if (compressedColumns.Length == 0)
            {
                // With no selected compressed columns, all rows count as one group, numbered 1.
                col = new ConstantColumn(totalRows, Cell.NewNumber(1m));
            }
            else
            {
                int[][] groups = ArrayModule.SortBy(
                    FSharpFunc<int[], int>.FromConverter(group => group[0]),
                    RowGrouping.groupColumns(totalRows, cancellationToken, compressedColumns));

                int[] vector = new int[totalRows];
                // The vocabulary has one slot per group plus slot 0, which stays Cell.Nothing.
                // Group number k is stored at index k, so a vector entry can be used directly as
                // the vocabulary index.
                Cell[] vocabulary = ArrayModule.Create(groups.Length + 1, Cell.Nothing);

                for (int i = 0; i < groups.Length; i++)
                {
                    int groupNumber = i + 1;
                    vocabulary[groupNumber] = Cell.NewNumber(Convert.ToDecimal(groupNumber));
                    foreach (int row in groups[i])
                    {
                        vector[row] = groupNumber;
                    }
                }

                // The second argument to fromArray is the largest index the vector holds, which is
                // the group count.
                col = new CompressedColumn(vocabulary, ColumnVector.fromArray(true, vocabulary.Length - 1, vector), false, true);
            }

            // The name comes from the string table and is made unique against the input field
            // names.
            string name = Utils.getUniqueColumnName(StringTable.Get(-1604458155), inputFields);
            Field col1 = action.NewField(name, col, null, null, null);
            // The new field goes before the input fields.
            return ArrayModule.Append(new[] { col1 }, inputFields);
        }

        /// <summary>
        /// Numbers rows from 1 to totalRows. With Repeat set, it numbers 1 to interval and then
        /// starts again, and it can also add a column saying which repetition each row belongs to.
        /// </summary>
        internal static Field[] queryActionEnumerateRows(EvaluationContext ctx, EnumerateRowsAction action)
        {
            var properties = action.Properties;
            Field[] inputFields = properties.Item2;
            int totalRows = properties.Item3;
            CancellationToken cancellationToken = ctx.CancellationToken;
            bool repeat = action.Repeat;
            // RepeatAfter is evaluated and checked even when Repeat is off.
            int interval = action.RepeatAfter.GetIntValue(ctx.Parameters, action.FirstInput).Value;

            bool addRepetitionCount = repeat ? action.AddRepetitionCountColumn : false;

            if (interval < 1)
            {
                throw new Exception("Expected positive integer value in REPEAT AFTER clause.");
            }

            int repetitions;
            if (repeat)
            {
                int r;
                // Repetitions is the ceiling of totalRows / interval. For example, 10 rows with
                // interval 4 gives q = 2 and r = 2, so repetitions = 3.
                int q = Math.DivRem(totalRows, interval, out r);
                repetitions = r == 0 ? q : q + 1;
            }
            else
            {
                repetitions = 1;
            }

            // Caps the counter range at the row count. For example, 10 rows with interval 20 gives
            // values 1..10.
            int rowsPerRepetition = repeat ? Math.Min(interval, totalRows) : totalRows;

            ColumnBase col;
            if (totalRows == 0)
            {
                col = ConstantColumn.empty;
            }
            else if (interval == 1 && !addRepetitionCount)
            {
                col = new ConstantColumn(totalRows, Cell.NewNumber(1m));
            }
            else
            {
                // When a repetition count is added, its column reuses this vocabulary (see
                // col.GetVocabulary below), so the vocabulary must hold the larger of the two
                // ranges. For example, 10 rows with interval 3 gives rowsPerRepetition 3 and
                // repetitions 4, so the size is 4.
                int vocabularySize = repeat
                    ? (addRepetitionCount ? Math.Max(rowsPerRepetition, repetitions) : rowsPerRepetition)
                    : totalRows;

                // Entry j holds the number j. Entry 0 is overwritten next.
                Cell[] vocabulary = ArrayModule.Parallel.Initialize(vocabularySize + 1, FSharpFunc<int, Cell>.FromConverter(j =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    return Cell.NewNumber(Convert.ToDecimal(j));
                }));

                vocabulary[0] = Cell.Nothing;

                CompressedBitArray colvec;
                if (repeat)
                {
                    // For example, interval 4 over 10 rows gives 1,2,3,4,1,2,3,4,1,2.
                    colvec = ColumnVector.init(true, rowsPerRepetition, totalRows, FSharpFunc<int, int>.FromConverter(i =>
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        return i % interval + 1;
                    }));
                }
                else
                {
                    colvec = ColumnVector.init(true, totalRows, totalRows, FSharpFunc<int, int>.FromConverter(i =>
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        return i + 1;
                    }));
                }

                col = new CompressedColumn(vocabulary, colvec, false, rowsPerRepetition >= repetitions);
            }

            string name = Utils.getUniqueColumnName(Utils.internalAutoColumnName, inputFields);
            Field col1 = action.NewField(name, col, null, null, null);

            if (!addRepetitionCount)
            {
                Field[] internalFields = new[] { col1 };
                return ArrayModule.Append(internalFields, inputFields);
            }
            else
            {
                // Builds the repetition-count column, named uniquely against the input fields.
                string repetitionName = Utils.getUniqueColumnName(Utils.internalRepetitionCountColumnName, inputFields);
                ColumnBase col2;
                if (totalRows == 0)
                {
                    col2 = ConstantColumn.empty;
                }
                else if (repetitions == 1)
                {
                    col2 = new ConstantColumn(totalRows, Cell.NewNumber(1m));
                }
                else
                {
                    // Integer division groups consecutive runs of interval rows. For example,
                    // interval 4 over 10 rows gives 1,1,1,1,2,2,2,2,3,3.
                    CompressedBitArray colvec = ColumnVector.init(true, repetitions, totalRows, FSharpFunc<int, int>.FromConverter(i =>
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        return i / interval + 1;
                    }));
                    // Since addRepetitionCount is true here, col was built as a compressed column
                    // whose vocabulary covers 1..repetitions.
                    col2 = new CompressedColumn(col.GetVocabulary(), colvec, false, repetitions >= rowsPerRepetition);
                }

                Field col2x = action.NewField(repetitionName, col2, null, null, null);
                Field[] internalFields = new[] { col1, col2x };
                // The row counter comes first, then the repetition count, then the input fields.
                return ArrayModule.Append(internalFields, inputFields);
            }
        }

        /// <summary>
        /// Numbers rows 1, 2, … within each group, in the order the group lists its rows. Repeat
        /// settings are not used on this path.
        /// </summary>
        internal static Field[] queryActionEnumerateRowsGrouped(EnumerateRowsAction action, Field[] inputFields, int totalRows, CancellationToken cancellationToken, CompressedColumn[] selectedColumns)
        {
            ColumnBase col1x;
            if (totalRows == 0)
            {
                col1x = ConstantColumn.empty;
            }
            else
            {
                // For example, groups [[0,2],[1]] give the vector [1,1,2] and max 2, so the
                // vocabulary is [Nothing,1,2].
                int[][] groups = RowGrouping.groupColumns(totalRows, cancellationToken, selectedColumns);

                int[] vector = new int[totalRows];
                int max = -1;

                // we initialize the vector based on group membership
                foreach (int[] g in groups)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    int l = g.Length;
                    // The largest group size sets the top vocabulary index.
                    if (l > max) max = l;
                    for (int i = 0; i < g.Length; i++)
                    {
                        vector[g[i]] = i + 1;
                    }
                }

                Cell[] voc = ArrayModule.ZeroCreate<Cell>(max + 1);
                // we create the vocabulary
                for (int i = 0; i < voc.Length; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    voc[i] = Cell.NewNumber(Convert.ToDecimal(i));
                }
                // first cell is always "nothing"
                voc[0] = Cell.Nothing;
                // The vector's largest index is max, which is voc.Length - 1.
                col1x = new CompressedColumn(voc, ColumnVector.fromArray(true, voc.Length - 1, vector), false, true);
            }

            string name = Utils.getUniqueColumnName(Utils.internalAutoColumnName, inputFields);
            Field col1 = action.NewField(name, col1x, null, null, null);
            Field[] internalFields = new[] { col1 };
            return ArrayModule.Append(internalFields, inputFields);
        }

        /// <summary>
        /// Grouped entry point. Group keys come from action.GroupColumns, limited to those that
        /// select as compressed columns.
        /// </summary>
        internal static Field[] queryActionEnumerateRows1(EvaluationContext ctx, EnumerateRowsAction action)
        {
            var properties = action.Properties;
            Field[] inputFields = properties.Item2;
            int totalRows = properties.Item3;
            CancellationToken cancellationToken = ctx.CancellationToken;
            CompressedColumn[] compressedColumns = FieldModule.selectCompressedColumns(DatasetModule.TrySelectFields(action.GroupColumns, inputFields));
            if (compressedColumns.Length == 0)
            {
                // for rules that have no "GROUP BY" columns, just run process as in non-grouped case
                return queryActionEnumerateRows(ctx, action);
            }
            // for rules that have GROUP BY, things are trickier
            return queryActionEnumerateRowsGrouped(action, inputFields, totalRows, cancellationToken, compressedColumns);
        }

        /// <summary>
        /// Dispatches on EnumerateInGroups.
        /// </summary>
        internal static Field[] queryActionEnumerateRows2(EvaluationContext ctx, EnumerateRowsAction action)
        {
            if (action.EnumerateInGroups)
            {
                return queryActionEnumerateRows1(ctx, action);
            }
            return queryActionEnumerateRows(ctx, action);
        }

        /// <summary>
        /// Gives each row its own newly generated GUID as text. Row i maps to vocabulary slot i +
        /// 1, so every value appears once. No zero-row branch is needed: the vocabulary is then
        /// just slot 0.
        /// </summary>
        internal static Field[] queryActionGenerateUids(EvaluationContext ctx, GenerateUidsAction action)
        {
            var properties = action.Properties;
            int totalRows = properties.Item3;
            Field[] inputFields = properties.Item2;
            CancellationToken cancellationToken = ctx.CancellationToken;

            // totalRows + 1 GUIDs are generated in parallel, and slot 0 is then replaced by
            // Cell.Nothing.
            Cell[] vocabulary = ArrayModule.Parallel.Initialize(totalRows + 1, FSharpFunc<int, Cell>.FromConverter(_ =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                return Cell.NewText(Guid.NewGuid().ToString());
            }));

            vocabulary[0] = Cell.Nothing;

            CompressedBitArray colvec = ColumnVector.init(true, vocabulary.Length - 1, totalRows, FSharpFunc<int, int>.FromConverter(i =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                return i + 1;
            }));

            string name = Utils.getUniqueColumnName(StringTable.Get(-1604458177), inputFields);
            CompressedColumn col = new CompressedColumn(vocabulary, colvec, false, true);

            Field col1 = action.NewField(name, col, null, null, null);
            return ArrayModule.Append(new[] { col1 }, inputFields);
        }
    }
}
