/*
 * Builds the extra columns that enumeration actions put in front of a table's fields: a group
 * number per row, a row index that can wrap into repeated blocks with an optional repetition
 * number, a position within each key group, and a GUID per row. Each builder reads the existing
 * fields and the row count from action.Properties and works out one 1-based integer code per row.
 * It packs those codes through an IntCompressor into a CompressedBitArray and pairs them with a
 * vocabulary whose slot 0 is Cell.Nothing and whose slot k holds the number k, or GUID text. Empty
 * tables get ConstantColumn.empty, and cases where every row has the value 1 get a ConstantColumn
 * instead. The nested closure classes are the callbacks handed to the F# array helpers, and the
 * cancellation token is checked inside the per-row and per-element loops.
 */
using System;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.DataServices.Aux;
using Morph.Engine;
using Morph.FSContracts;
using RowGrouping = Morph.DataServices.RowGrouping;

internal static class ActionColumnBuilder
{
    /// <summary>
    /// Numbers key groups in the order each group's first row appears and prepends that number
    /// column to the fields. For example, groups {0,2}, {1} and {3} give rows 0 to 3 the codes
    /// 1,2,1,3 and the vocabulary [Nothing,1,2,3].
    /// </summary>
    internal static Field[] BuildGroupFields(EvaluationContext context, EnumerateGroupsAction action)
    {
        int rowCount;
        int[] groupIds;
        int index;
        Field[] fields;
        Cell[] cells;
        var properties = action.Properties;
        fields = properties.Item2;
        rowCount = properties.Item3;
        var token = context.CancellationToken;
        var selectedFields = DatasetModule.TrySelectFields(action.ColumnNames, fields);
        CompressedColumn[] keyColumns = FieldModule.selectCompressedColumns(selectedFields);
        ColumnBase column;
        // A table with no rows gets an empty column rather than a compressor of length zero.
        if (rowCount == 0)
        {
            column = ConstantColumn.empty;
        }
        else
        {
            // With no usable key columns the whole table counts as one group, so every row is
            // group 1.
            if (keyColumns.Length == 0)
            {
                column = new ConstantColumn(rowCount, Cell.NewNumber(1m));
            }
            else
            {
                // Sorting by each group's first listed row makes group numbers follow the table
                // order, whatever order groupColumns returns the groups in.
                int[][] groups = ArrayModule.SortBy(FirstElementSelector.Instance, RowGrouping.groupColumns(rowCount, token, keyColumns));
                groupIds = ArrayModule.ZeroCreate<int>(rowCount);
                // The vocabulary holds one slot per group plus slot 0. GroupAssigner overwrites
                // slots 1..n, and slot 0 stays Nothing.
                cells = ArrayModule.Create<Cell>(groups.Length + 1, Cell.Nothing);
                // GroupAssigner fills groupIds[row] with the group's 1-based number and
                // cells[number] with the matching number cell, so each code is also its own
                // vocabulary index.
                ArrayModule.IterateIndexed(new GroupAssigner(groupIds, cells), groups);
                Cell[] vocabulary = cells;
                // The largest code equals the group count, which is the last vocabulary index. The
                // compressor uses it to size its bit width.
                int maxValue = cells.Length - 1;
                IntCompressor compressor = new IntCompressor(groupIds.Length, maxValue);
                Cell[] columnVocabulary = vocabulary;
                for (index = 0; index < groupIds.Length; index++)
                {
                    compressor.Add(groupIds[index]);
                }
                Cell[] finalVocabulary = columnVocabulary;
                CompressionResult result = compressor.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
                column = new CompressedColumn(
                    finalVocabulary,
                    CompressedBitArray.create(result.Data, result.BitWidth, result.Count),
                    false,
                    true
                );
            }
        }

        ColumnBase groupColumn = column;
        // The new column's name comes from fqx, which is given the existing fields along with the
        // looked-up base name.
        string name = ActionNavigator.fqx(StringLookup.LookupString(-1667699116), fields);
        Nullable<int> width = default;
        Nullable<ColumnFormat> format = default;
        // Append puts the new field first, ahead of all the original fields.
        return ArrayModule.Append(new Field[]{action.NewField(name, groupColumn, null, width, format)}, fields);
    }
    /// <summary>
    /// Builds the row-index column. Without repeat, row r gets code r+1. With repeat, the code
    /// restarts every repeatAfter rows. For example, 7 rows with repeatAfter 3 give 1,2,3,1,2,3,1.
    /// </summary>
    internal static ColumnBase BuildRowIndexColumn(int rowCount, System.Threading.CancellationToken token, bool repeat, int repeatAfter, bool addRepetitionCount, int repetitionCount, int blockSize, Microsoft.FSharp.Core.Unit unit)
    {
        int maxValue;
        if (repeat)
        {
            if (addRepetitionCount)
            {
                // The vocabulary is made large enough to also hold repetition numbers, because
                // AddRowFields reuses this column's vocabulary for its repetition codes.
                maxValue = System.Math.Max(blockSize, repetitionCount);
            }
            else
            {
                maxValue = blockSize;
            }
        }
        else
        {
            maxValue = rowCount;
        }
        int vocabularySize = maxValue;
        Cell[] vocabulary = ArrayModule.Parallel.Initialize(
            vocabularySize + 1,
            new NumberCellFactory(token)
        );
        // Slot 0 is reserved for Nothing, which replaces the number 0 that NumberCellFactory
        // produced there.
        vocabulary[0] = Cell.Nothing;
        CompressedBitArray bits;
        if (repeat)
        {
            // Codes never exceed blockSize, which is min(repeatAfter, rowCount), so this is the
            // compressor's maximum.
            IntCompressor repeatCompressor = new IntCompressor(rowCount, blockSize);
            int row = 0;
            int lastRow = rowCount - 1;
            if (lastRow >= row)
            {
                int next;
                do
                {
                    IntCompressor compressor = repeatCompressor;
                    token.ThrowIfCancellationRequested();
                    // The modulo wraps the code back to 1 at the start of each block.
                    compressor.Add(row % repeatAfter + 1);
                    next = row + 1;
                    row = next;
                }
                while (next != lastRow + 1);
            }
            CompressionResult result = repeatCompressor.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
            bits = CompressedBitArray.create(result.Data, result.BitWidth, result.Count);
        }
        else
        {
            // Without repeat the codes run 1..rowCount, so rowCount is the largest value.
            IntCompressor plainCompressor = new IntCompressor(rowCount, rowCount);
            int row = 0;
            int lastRow = rowCount - 1;
            if (lastRow >= row)
            {
                int next;
                do
                {
                    IntCompressor compressor = plainCompressor;
                    token.ThrowIfCancellationRequested();
                    compressor.Add(row + 1);
                    next = row + 1;
                    row = next;
                }
                while (next != lastRow + 1);
            }
            CompressionResult result = plainCompressor.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
            bits = CompressedBitArray.create(result.Data, result.BitWidth, result.Count);
        }
        // The flag is true when a block is at least as long as the number of blocks. Without
        // repeat, repetitionCount is 1, so it holds for any non-empty table.
        bool isSorted = blockSize >= repetitionCount;
        return new CompressedColumn(vocabulary, bits, false, isSorted);
    }
    /// <summary>
    /// Builds the repetition-number column, where row r gets r / repeatAfter + 1, and returns it
    /// after the index field. It does not add the original fields, because BuildRepeatFields
    /// appends them.
    /// </summary>
    internal static Field[] AddRowFields(EnumerateRowsAction action, Field[] fields, int rowCount, System.Threading.CancellationToken token, int repeatAfter, int repetitionCount, int blockSize, ColumnBase indexColumn, Field indexField, Microsoft.FSharp.Core.Unit unit)
    {
        string name = ActionNavigator.fqx(StringLookup.LookupString(-1667699130), fields);
        ColumnBase column;
        if (rowCount == 0)
        {
            column = ConstantColumn.empty;
        }
        else
        {
            // A single repetition means every row is in block 1. This happens when repeatAfter is
            // at least rowCount.
            if (repetitionCount == 1)
            {
                column = new ConstantColumn(rowCount, Cell.NewNumber(1m));
            }
            else
            {
                // Codes go up to repetitionCount, which BuildRowIndexColumn already counted in its
                // vocabulary size.
                IntCompressor repetitionCompressor = new IntCompressor(rowCount, repetitionCount);
                int row = 0;
                int lastRow = rowCount - 1;
                if (lastRow >= row)
                {
                    int next;
                    do
                    {
                        IntCompressor compressor = repetitionCompressor;
                        token.ThrowIfCancellationRequested();
                        // With 7 rows and repeatAfter 3 this gives 1,1,1,2,2,2,3.
                        compressor.Add(row / repeatAfter + 1);
                        next = row + 1;
                        row = next;
                    }
                    while (next != lastRow + 1);
                }
                CompressionResult result = repetitionCompressor.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
                CompressedBitArray bits = CompressedBitArray.create(result.Data, result.BitWidth, result.Count);
                bool isSorted = repetitionCount >= blockSize;
                // The index column's vocabulary is shared, so code k here means the same number k
                // as it does in the index column.
                column = new CompressedColumn(indexColumn.GetVocabulary(), bits, false, isSorted);
            }
        }

        ColumnBase repetitionColumn = column;
        Nullable<int> width = default;
        Nullable<ColumnFormat> format = default;
        // The index field comes first, then the repetition field.
        return new Field[]{indexField, action.NewField(name, repetitionColumn, null, width, format)};
    }
    /// <summary>
    /// Works out the block length, the number of blocks and the block size, then builds the index
    /// column and, when asked for, the repetition column, and prepends them to the fields.
    /// </summary>
    internal static Field[] BuildRepeatFields(EvaluationContext context, EnumerateRowsAction action)
    {
        Nullable<int> width = default;
        Nullable<ColumnFormat> format = default;
        int rowCount;
        int repeatAfter;
        bool repeat;
        Field[] fields;
        int blockSize;
        var properties = action.Properties;
        fields = properties.Item2;
        rowCount = properties.Item3;
        var token = context.CancellationToken;
        repeat = action.Repeat;
        bool addRepetitionCount;
        int repetitionCount;
        int integerDividend;
        bool addCount;
        if (repeat)
        {
            addCount = action.AddRepetitionCountColumn;
        }
        else
        {
            addCount = false;
        }
        addRepetitionCount = addCount;
        // RepeatAfter is set, validated and saved only with Repeat; without it one block covers the table.
        repeatAfter = repeat ? action.RepeatAfter.GetIntValue(context.Model.Parameters, action.FirstInput).Value : System.Math.Max(rowCount, 1);
        // This check runs before DivRem, so division by zero cannot happen below. Using
        // Max(rowCount, 1) when not repeating keeps an empty table from failing the check.
        if (repeatAfter < 1)
        {
            throw new Exception(StringLookup.LookupString(-1667699081));
        }
        if (repeat)
        {
            // This is a ceiling division, and the remainder only chooses whether a partial last
            // block adds one. For example, 7/3 gives quotient 2 and remainder 1, so 3 blocks; 6/3
            // gives 2 blocks; 0 rows give 0.
            integerDividend = System.Math.DivRem(rowCount, repeatAfter, out repetitionCount);
            switch (repetitionCount)
            {
                case 0:
                    repetitionCount = integerDividend;
                    break;
                default:
                    repetitionCount = integerDividend + 1;
                    break;
            }
        }
        else
        {
            repetitionCount = 1;
        }

        if (repeat)
        {
            // With repeatAfter 10 and 4 rows, a block holds only 4 rows, so the index codes stop
            // at 4.
            blockSize = System.Math.Min(repeatAfter, rowCount);
        }
        else
        {
            blockSize = rowCount;
        }

        ColumnBase column;
        if (rowCount == 0)
        {
            column = ConstantColumn.empty;
        }
        else
        {
            // When repeating with repeatAfter 1 every index is 1, so a constant column is used
            // unless the repetition-count column needs the index column's vocabulary.
            if (repeat && repeatAfter == 1 && !addRepetitionCount)
            {
                column = new ConstantColumn(rowCount, Cell.NewNumber(1m));
            }
            else
            {
                column = BuildRowIndexColumn(rowCount, token, repeat, repeatAfter, addRepetitionCount, repetitionCount, blockSize, null);
            }
        }

        ColumnBase indexColumn = column;
        // The index column's name comes from fqx, given the existing fields.
        string name = ActionNavigator.fqx(StringLookup.LookupString(-1667698766), fields);
        Field indexField = action.NewField(name, indexColumn, null, width, format);

        Field[] newFields;
        if (addRepetitionCount)
        {
            // AddRowFields returns both the index field and the repetition field.
            newFields = AddRowFields(action, fields, rowCount, token, repeatAfter, repetitionCount, blockSize, indexColumn, indexField, null);
        }
        else
        {
            newFields = new Field[]{indexField};
        }
        // The new fields are placed in front of the original fields.
        return ArrayModule.Append(newFields, fields);
    }
    /// <summary>
    /// Gives each row its 1-based position within its key group. For example, groups {0,2,5} and
    /// {1,3} give rows 0,1,2,3,5 the positions 1,1,2,2,3 and the vocabulary [Nothing,1,2,3].
    /// </summary>
    internal static Field[] BuildGroupedRowFields(EvaluationContext context, EnumerateRowsAction action)
    {
        int groupSize, index;
        Cell[] cells;
        Field[] fields;
        int rowCount;
        Cell[] vocabulary;
        string name;
        var properties = action.Properties;
        fields = properties.Item2;
        rowCount = properties.Item3;
        var token = context.CancellationToken;
        Field[] selectedFields = DatasetModule.TrySelectFields(action.GroupColumns, fields);
        CompressedColumn[] keyColumns = FieldModule.selectCompressedColumns(selectedFields);
        // With no usable group columns, this falls back to plain numbering through
        // BuildRepeatFields.
        if (keyColumns.Length == 0)
        {
            return BuildRepeatFields(context, action);
        }

        ColumnBase column;
        if (rowCount == 0)
        {
            column = ConstantColumn.empty;
        }
        else
        {
            // Unlike BuildGroupFields, the groups are not sorted here. Within a group, the
            // position follows the order of that group's array.
            int[][] groups = RowGrouping.groupColumns(rowCount, token, keyColumns);
            int[] positions = ArrayModule.ZeroCreate<int>(rowCount);
            // Starting at -1 lets the first group's size always replace it, and the maximum sets
            // the vocabulary length.
            int maxGroupSize = -1;
            if (groups == null)
            {
                throw new System.ArgumentNullException(StringLookup.LookupString(-1667703484));
            }
            for (index = 0; index < groups.Length; index++)
            {
                int[] group = groups[index];
                token.ThrowIfCancellationRequested();
                groupSize = ArrayModule.Length(group);
                if (groupSize > maxGroupSize)
                {
                    maxGroupSize = groupSize;
                }
                // PositionRecorder writes positions[row] = index within the group + 1.
                ArrayModule.IterateIndexed(new PositionRecorder(positions), group);
            }
            // The vocabulary needs slots 0..maxGroupSize, so its length is one more than the
            // largest group.
            index = maxGroupSize + 1;
            if (index < 0)
            {
                object[] formatArgs = new object[]{
                    Microsoft.FSharp.Core.LanguagePrimitives.ErrorStrings.InputMustBeNonNegativeString,
                    StringLookup.LookupString(-1667710549),
                    index
                };
                string message = string.Format(StringLookup.LookupString(-1667710505), formatArgs);
                throw new ArgumentException(message, StringLookup.LookupString(-1667710549));
            }
            // Each slot k holds the number k, and slot 0 is overwritten with Nothing below.
            cells = new Cell[index];
            for (groupSize = 0; groupSize < cells.Length; groupSize++)
            {
                Cell[] target = cells;
                int position = groupSize;
                token.ThrowIfCancellationRequested();
                target[position] = Cell.NewNumber(System.Convert.ToDecimal(groupSize));
            }
            vocabulary = cells;
            vocabulary[0] = Cell.Nothing;
            Cell[] numberedCells = vocabulary;
            index = vocabulary.Length - 1;
            // The largest code is the largest group size, vocabulary.Length - 1.
            IntCompressor compressor = new IntCompressor(positions.Length, index);
            cells = numberedCells;
            for (groupSize = 0; groupSize < positions.Length; groupSize++)
            {
                compressor.Add(positions[groupSize]);
            }
            Cell[] finalVocabulary = cells;
            CompressionResult result = compressor.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
            column = new CompressedColumn(
                finalVocabulary,
                CompressedBitArray.create(result.Data, result.BitWidth, result.Count),
                false,
                true
            );
        }

        ColumnBase positionColumn = column;
        name = ActionNavigator.fqx(StringLookup.LookupString(-1667698766), fields);
        Nullable<int> width = default;
        Nullable<ColumnFormat> format = default;
        return ArrayModule.Append(new Field[]{action.NewField(name, positionColumn, null, width, format)}, fields);
    }
    /// <summary>
    /// Chooses per-group position numbering or plain or repeated row numbering, based on
    /// EnumerateInGroups.
    /// </summary>
    internal static Field[] BuildRowFields(EvaluationContext context, EnumerateRowsAction action)
    {
        if (action.EnumerateInGroups)
        {
            return BuildGroupedRowFields(context, action);
        }
        else
        {
            return BuildRepeatFields(context, action);
        }

    }
    /// <summary>
    /// Gives every row its own vocabulary entry holding freshly generated GUID text: row r gets
    /// code r+1. With zero rows the vocabulary is only [Nothing] and no codes are added.
    /// </summary>
    internal static Field[] BuildUidFields(EvaluationContext context, GenerateUidsAction action)
    {
        int rowCount;
        Cell[] vocabulary;
        var properties = action.Properties;
        rowCount = properties.Item3;
        Field[] fields = properties.Item2;
        var token = context.CancellationToken;
        // The GUID strings are created in parallel, one for each vocabulary slot, including slot
        // 0.
        vocabulary = ArrayModule.Parallel.Initialize(
            rowCount + 1,
            new GuidCellFactory(token)
        );
        // Slot 0 is overwritten, so only slots 1..rowCount keep GUIDs.
        vocabulary[0] = Cell.Nothing;
        CompressedBitArray bits;
        int maxValue = vocabulary.Length - 1;
        IntCompressor uidCompressor = new IntCompressor(rowCount, maxValue);
        int row = 0;
        int lastRow = rowCount - 1;
        if (lastRow >= row)
        {
            int next;
            do
            {
                IntCompressor compressor = uidCompressor;
                token.ThrowIfCancellationRequested();
                compressor.Add(row + 1);
                next = row + 1;
                row = next;
            }
            while (next != lastRow + 1);
        }
        CompressionResult result = uidCompressor.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
        bits = CompressedBitArray.create(result.Data, result.BitWidth, result.Count);
        string name = ActionNavigator.fqx(StringLookup.LookupString(-1667698754), fields);
        CompressedColumn uidColumn = new CompressedColumn(vocabulary, bits, false, true);
        Nullable<int> width = default;
        Nullable<ColumnFormat> format = default;
        // The UID field is prepended to the original fields.
        return ArrayModule.Append(new Field[]{action.NewField(name, uidColumn, null, width, format)}, fields);
    }

    /// <summary>
    /// Callback for Parallel.Initialize that returns a new random GUID as a text cell. The index is
    /// ignored.
    /// </summary>
    internal sealed class GuidCellFactory : FSharpFunc<int, Cell>
    {
        public CancellationToken Token;

        internal GuidCellFactory(CancellationToken token)
        {
            Token = token;
        }

        /// <summary>
        /// Checking the token on every element lets a long parallel fill stop early.
        /// </summary>
        public override Cell Invoke(int index)
        {
            Token.ThrowIfCancellationRequested();
            Guid guid = Guid.NewGuid();
            return Cell.NewText(guid.ToString());
        }
    }

    /// <summary>
    /// Callback for IterateIndexed over the sorted groups. It turns the group index i into number
    /// i+1 and records that number both in the vocabulary slot and for every row in the group.
    /// </summary>
    internal sealed class GroupAssigner : OptimizedClosures.FSharpFunc<int, int[], Unit>
    {
        public int[] GroupIds;
        public Cell[] Cells;

        internal GroupAssigner(int[] groupIds, Cell[] cells)
        {
            GroupIds = groupIds;
            Cells = cells;
        }

        /// <summary>
        /// The vocabulary slot is written before the null check, so a null group still fills its
        /// cell before the exception is thrown.
        /// </summary>
        public override Unit Invoke(int groupIndex, int[] rows)
        {
            int groupId = groupIndex + 1;
            Cells[groupId] = Cell.NewNumber(System.Convert.ToDecimal(groupId));
            if (rows == null)
            {
                throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            }
            for (int i = 0; i < rows.Length; i++)
            {
                GroupIds[rows[i]] = groupId;
            }
            return null;
        }
    }

    /// <summary>
    /// Callback for IterateIndexed over one group's rows. It stores each row's 1-based place within
    /// the group.
    /// </summary>
    internal sealed class PositionRecorder : OptimizedClosures.FSharpFunc<int, int, Unit>
    {
        public int[] Positions;

        internal PositionRecorder(int[] positions)
        {
            Positions = positions;
        }

        /// <summary>
        /// Here position is the index inside the group array and row is the table row stored there.
        /// </summary>
        public override Unit Invoke(int position, int row)
        {
            Positions[row] = position + 1;
            return null;
        }
    }

    /// <summary>
    /// Sort key that returns an array's first element. It is used to order groups by the first row
    /// listed, and an empty array would throw IndexOutOfRangeException.
    /// </summary>
    internal sealed class FirstElementSelector : FSharpFunc<int[], int>
    {
        internal static readonly FirstElementSelector Instance = new FirstElementSelector();

        internal FirstElementSelector()
        {
        }

        public override int Invoke(int[] values)
        {
            return values[0];
        }
    }

    /// <summary>
    /// Callback for Parallel.Initialize that makes number cells equal to their index, so vocabulary
    /// slot k holds k.
    /// </summary>
    internal sealed class NumberCellFactory : FSharpFunc<int, Cell>
    {
        public CancellationToken Token;

        internal NumberCellFactory(CancellationToken token)
        {
            Token = token;
        }

        /// <summary>
        /// The token is checked on every element, so cancellation can stop the parallel fill
        /// partway through.
        /// </summary>
        public override Cell Invoke(int index)
        {
            Token.ThrowIfCancellationRequested();
            return Cell.NewNumber(System.Convert.ToDecimal(index));
        }
    }
}
