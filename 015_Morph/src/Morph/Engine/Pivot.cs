/*
 * Reshapes a data field into one column per distinct value of a label field, with one output row
 * per group of row indexes. getLabelsInfo reads the label field's compressed or constant column
 * into a LabelsInfo, which holds the label count, a row-to-label-index function and a
 * label-index-to-label function. aggregate and pivotFirst need that LabelsInfo and an int[][] of
 * groups whose row indexes address both the label field and the data field. They fill a
 * [label][group] table in parallel, one closure call per group. ensureNoErrorLabels is a separate
 * check that throws when a label value is an Error cell; the small closure classes below are the
 * function objects these steps pass to ArrayModule and OptionModule.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.CSContracts.Actions;
using Morph.FSContracts;


namespace Morph.Engine
{
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static class Pivot
    {

        /// <summary>
        /// Upper bound on the number of distinct labels getLabelsInfo accepts; the error message
        /// there formats the literal 100000 rather than calling this.
        /// </summary>
        [DebuggerNonUserCode]
        internal static int maxLabelCount() => 100000;
        
        /// <summary>
        /// Finds the first Error-tagged label value, if any, and throws with its text; returns
        /// normally when there is none.
        /// </summary>
        internal static void ensureNoErrorLabels(Field labelField)
        {
            ColumnBase column = labelField.Column;
            ConstantColumn constantColumn;
            FSharpOption<string> errorText;
            // With an exact vocabulary, every distinct value is listed, so scanning Vocabulary
            // with IsErrorCell finds any error label; ErrorText then maps the found cell to its
            // message, and not finding one leaves the option None.
            if (column is CompressedColumn compressed && compressed.IsVocabularyExact)
            {
                var vocabularyColumn = compressed;
                errorText = OptionModule.Map<Cell, string>(
                        new ErrorText(),
                        ArrayModule.TryFind<Cell>(
                            new IsErrorCell(), 
                            vocabularyColumn.Vocabulary));
            }
            else if ((constantColumn = column as ConstantColumn) != null)
            {
                var constColumn = constantColumn;
                var constant = constColumn.Constant;
                // Tag 0 is the Error case, as the cast below relies on; any other constant leaves
                // errorText as null, which is F#'s None.
                if (constant.Tag == 0)
                {
                    var errorCell = (Cell.Error)constant;
                    errorText = FSharpOption<string>.Some(errorCell.Item);
                }
                else 
                    errorText = null;
            }
            else
            {
                // Any column kind other than an exact-vocabulary compressed column or a constant
                // column goes to Helper.systemfail.
                var failure = Helper.systemfail<FSharpOption<string>>(
                    ylHQSz.xpa(ErrorStrings.shouldNotHappen));
                errorText = failure;
            }
            // Iterating over the option calls FailOnErrorLabel only for Some, so a column without
            // error labels passes through silently.
            var failOnErrorLabel = new FailOnErrorLabel();

            OptionModule.Iterate(failOnErrorLabel, errorText);
            return;
        }

        /// <summary>
        /// Builds the LabelsInfo for a label field; only exact-vocabulary compressed columns and
        /// constant columns are handled.
        /// </summary>
        internal static LabelsInfo getLabelsInfo(Field labelField)
        {
            ColumnBase column = labelField.Column;

            if (column is CompressedColumn compressed && compressed.IsVocabularyExact)
            {
                var vocabularyColumn = compressed;
                // When HasNothing is false the first vocabulary slot is not counted as a label,
                // e.g. a 4-entry vocabulary gives 3 labels, and the index and label functions
                // below shift by one to match; when true all 4 entries are labels.
                int labelCount = vocabularyColumn.HasNothing ? vocabularyColumn.Vocabulary.Length : (vocabularyColumn.Vocabulary.Length - 1);

                // Guards against building more output columns than maxLabelCount; the count is
                // checked before any column arrays are allocated in aggregate or pivotFirst.
                if (labelCount > maxLabelCount())
                {
                    string message = PrintfModule.PrintFormatToStringThen<FSharpFunc<int, string>>(
                                new PrintfFormat<FSharpFunc<int, string>, Unit, string, string, int>(
                                    ylHQSz.xpa(ErrorStrings.contactUs)))
                                .Invoke(100000);
                            
                    throw new Exception(message);
                }

                int count = labelCount;

                // Both functions unpack the row's vocabulary index from the bit-packed vector; the
                // shifted one subtracts 1 so label indexes start at 0 when slot 0 is excluded.
                FSharpFunc<int, int> indexOf = 
                    vocabularyColumn.HasNothing
                    ? (FSharpFunc<int, int>)new PackedLabelIndex(vocabularyColumn) 
                    : new ShiftedLabelIndex(vocabularyColumn);
                // Chosen in step with indexOf: label index k maps to Vocabulary[k] or Vocabulary[k
                // + 1], so indexOf and labelAt always agree on the same vocabulary entry.
                FSharpFunc<int, Cell> labelAt =
                    vocabularyColumn.HasNothing
                        ? (FSharpFunc<int, Cell>)new VocabularyLabel(vocabularyColumn) 
                        : new ShiftedVocabularyLabel(vocabularyColumn);

                var labelsInfo = new LabelsInfo(count, indexOf, labelAt);
                return labelsInfo;
            }
            else if (column is ConstantColumn constantColumn)
            {
                var constColumn = constantColumn;
                // A constant column has a single label: every row maps to index 0 and that index
                // maps back to the constant.
                var labelsInfo = new LabelsInfo(1, new ZeroLabelIndex(), new ConstantLabel(constColumn));
                return labelsInfo;
            }
            else
            {
                // Other column kinds go to Helper.systemfail.
                var failure = Helper.systemfail<LabelsInfo>(ylHQSz.xpa(ErrorStrings.shouldNotHappen));
                return failure;
            }
        }

        /// <summary>
        /// Folds each group's data cells into one accumulator per label, using aggrFun with
        /// default(T) as the start value; the result is indexed [labelIndex][groupIndex].
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1 })]
        internal static T[][] aggregate<T>(CancellationToken token, int[][] groups, Field dataField, LabelsInfo labelsInfo, Func<T, Cell, T> aggrFun)
        {
            // Allocates labelsInfo.count arrays, each groups.Length long, so every label gets one
            // slot per group before any parallel writes begin.
            T[][] newDataColumns = ArrayModule.Parallel.Initialize<T[]>(labelsInfo.count, new CreateAggregateColumn<T>(groups));
            var aggregateGroups = new AggregateGroups<T>(token, dataField, labelsInfo, aggrFun, newDataColumns);
            // Groups run in parallel, and each call writes only slots at its own groupIndex, so no
            // two calls update the same array element.
            ArrayModule.Parallel.IterateIndexed<int[]>(aggregateGroups, groups);
            return newDataColumns;
        }

        /// <summary>
        /// Each access returns a delegate to AddIntValue.Add, which widens ints to decimal before
        /// adding them to a ProtoColumn.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static Action<ProtoColumn, Nullable<int>> addNullableInt =>
                AddIntValue.Add;

        /// <summary>
        /// Each access returns a delegate to AddDecimalValue.Add; a null value becomes an empty
        /// cell.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static Action<ProtoColumn, Nullable<decimal>> addNullableDecimal =>
                AddDecimalValue.Add;

        /// <summary>
        /// For each group and label, keeps the first data cell (in the group's row order) that
        /// fills a still-empty slot, then compresses each label's cells into a Field named by the
        /// label's text.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
        internal static Tuple<Cell, Field>[] pivotFirst(CancellationToken token, int[][] groups, Field dataField, LabelsInfo labelsInfo)
        {
            // Slots start as Cell.Nothing, which FirstValueGroups treats as not yet filled.
            Cell[][] newDataColumns = ArrayModule.Parallel.Initialize<Cell[]>(labelsInfo.count, new CreateCellColumn(groups));
            var firstValueGroups = new FirstValueGroups(token, dataField, labelsInfo, newDataColumns);
            ArrayModule.Parallel.IterateIndexed<int[]>(firstValueGroups, groups);
            // Runs only after every group is processed; returns one (label, field) pair per label
            // in label-index order.
            return ArrayModule.Parallel.MapIndexed<Cell[], Tuple<Cell, Field>>(new ToCompressedField(token, labelsInfo), newDataColumns);
        }


        /// <summary>
        /// Delegates to action.NewField with the field's name and column and three null arguments.
        /// </summary>
        internal static Field newField(PivotAction action, Cell label, Field field)
        {
            return action.NewField(field.Name, field.Column, null, null, null);
        }

        /// <summary>
        /// Immutable record tying together the label count and the two mapping functions that
        /// getLabelsInfo builds.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
        internal sealed class LabelsInfo
        {
            /// <summary>
            /// Number of distinct labels, i.e. the number of output columns aggregate and
            /// pivotFirst allocate.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal int count;

            /// <summary>
            /// Maps a row of the label field to a label index in 0 .. count - 1.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpFunc<int, int> indexOf;

            /// <summary>
            /// Maps a label index back to its label cell, whose text names the output column.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpFunc<int, Cell> labelAt;

            internal LabelsInfo(int count, FSharpFunc<int, int> indexOf, FSharpFunc<int, Cell> labelAt)
            {
                this.count = count;
                this.indexOf = indexOf;
                this.labelAt = labelAt;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            internal int Count => count;

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            internal FSharpFunc<int, int> IndexOf => indexOf;

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            internal FSharpFunc<int, Cell> LabelAt => labelAt;

            /// <summary>
            /// Formats the record through the format string in MethodStrings.kvk.
            /// </summary>
            public override string ToString() =>
                ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<LabelsInfo, string>>(
                        new PrintfFormat<FSharpFunc<LabelsInfo, string>, Unit, string, string, LabelsInfo>(
                                ylHQSz.xpa(MethodStrings.kvk)))
                        .Invoke(this);
        }


        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal static class AddDecimalValue
        {
            /// <summary>
            /// Adds the decimal, or adds an empty cell when the value is null, so the column keeps
            /// one entry per group.
            /// </summary>
            internal static void Add(ProtoColumn protoColumn, Nullable<decimal> value)
            {
                if (value.HasValue)
                {
                    Nullable<decimal> Value = value;
                    protoColumn.Add(Value.Value);
                    return;
                }
                protoColumn.AddNothing();
            }
        }

        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal static class AddIntValue
        {
            /// <summary>
            /// Same as AddDecimalValue.Add but for int counts, widening them to decimal so both
            /// kinds go into decimal columns.
            /// </summary>
            internal static void Add(ProtoColumn protoColumn, Nullable<int> value)
            {
                if (value.HasValue)
                {
                    Nullable<int> Value = value;
                    protoColumn.Add(Convert.ToDecimal(Value.Value));
                    return;
                }
                protoColumn.AddNothing();
            }
        }

        /// <summary>
        /// Reads the row's packed vocabulary index from the column's bit vector unchanged; used
        /// when all vocabulary entries are labels.
        /// </summary>
        [Serializable]
        internal sealed class PackedLabelIndex : FSharpFunc<int, int>
        {
            public CompressedColumn compC;

            [DebuggerNonUserCode]
            internal PackedLabelIndex(CompressedColumn column) : base()
            {
                compC = column;
            }

            /// <summary>
            /// Values are BitWidth bits long and packed back to back in 64-bit words, so a value
            /// may straddle two words.
            /// </summary>
            public override int Invoke(int row)
            {
                var v = compC.Vector;
                ulong index = (ulong) row;

                // Rejects negative rows too, since casting a negative int to ulong gives a huge
                // value.
                if (index >= v.CountUL) throw new IndexOutOfRangeException();

                int i, j;
                
                // Bit offset of the value: i is the offset inside the word and j the word index;
                // e.g. width 5, row 13 gives bit 65, so word 1, bit 1.
                ulong localIndex = index * v.BitWidthUL;
                i = (int) (localIndex & 63UL);
                j = (int) (localIndex >> 6);

                ulong[] array = v.Array;
                ulong mask = v.Mask;
                int bitWidth = v.BitWidth;

                // Bits left in word j from offset i upward; if the value is wider, its high bits
                // are in word j + 1.
                int bitOverflow = 64 - i;

                ulong packed;

                // E.g. width 5, row 12: bit 60, so i = 60, j = 0 and only 4 bits remain; the low 4
                // bits come from array[0] >> 60 and the fifth from bit 0 of array[1], shifted up
                // by 4.
                if (bitWidth > bitOverflow)
                {
                    ulong at = array[j] >> i;
                    ulong next = array[j + 1];
                    ulong mask2 = (1UL << (bitWidth - bitOverflow)) - 1UL;
                    ulong hi = (next & mask2) << bitOverflow;
                    packed = at | hi;
                }
                else
                {
                    // The value fits inside one word, so shifting and applying the vector's mask
                    // extracts it.
                    packed = (array[j] >> i) & mask;
                }

                var t = (int)packed;
                
                return t;

            }
        }

        /// <summary>
        /// Same bit unpacking as PackedLabelIndex, but returns the stored index minus 1, matching
        /// the vocabulary whose first slot is not a label.
        /// </summary>
        [Serializable]
        internal sealed class ShiftedLabelIndex : FSharpFunc<int, int>
        {
            public CompressedColumn compC;

            [DebuggerNonUserCode]
            internal ShiftedLabelIndex(CompressedColumn column) : base()
            {
                compC = column;
            }

            public override int Invoke(int row)
            {
                var v = compC.Vector;
                
                ulong index = (ulong) row;

                if (index >= v.CountUL) throw new IndexOutOfRangeException();

                int i, j;

                ulong localIndex = index * v.BitWidthUL;
                i = (int) (localIndex & 63UL);
                j = (int) (localIndex >> 6);

                ulong[] array = v.Array;
                ulong mask = v.Mask;
                int bitWidth = v.BitWidth;

                int bitOverflow = 64 - i;

                ulong packed;

                if (bitWidth > bitOverflow)
                {
                    ulong at = array[j] >> i;
                    ulong next = array[j + 1];
                    ulong mask2 = (1UL << (bitWidth - bitOverflow)) - 1UL;
                    ulong hi = (next & mask2) << bitOverflow;
                    packed = at | hi;
                }
                else
                {
                    packed = (array[j] >> i) & mask;
                }

                // A stored 0 gives -1, which is not a valid label index.
                var t = ((int) packed) - 1;

                return t;
            }
        }

        /// <summary>
        /// Returns Vocabulary[labelIndex] directly, paired with PackedLabelIndex.
        /// </summary>
        [Serializable]
        internal sealed class VocabularyLabel : FSharpFunc<int, Cell>
        {
            public CompressedColumn compC;

            [DebuggerNonUserCode]
            internal VocabularyLabel(CompressedColumn column) : base()
            {
                compC = column;
            }

            public override Cell Invoke(int labelIndex) => compC.Vocabulary[labelIndex];
        }

        /// <summary>
        /// Pairs with ShiftedLabelIndex: label index k is stored value k + 1, so the label is read
        /// one slot further on.
        /// </summary>
        [Serializable]
        internal sealed class ShiftedVocabularyLabel : FSharpFunc<int, Cell>
        {
            public CompressedColumn compC;

            [DebuggerNonUserCode]
            internal ShiftedVocabularyLabel(CompressedColumn column) : base()
            {
                compC = column;
            }

            public override Cell Invoke(int labelIndex) => compC.Vocabulary[labelIndex + 1];
        }

        /// <summary>
        /// Every label index yields the column's constant; paired with ZeroLabelIndex, which only
        /// produces 0.
        /// </summary>
        [Serializable]
        internal sealed class ConstantLabel : FSharpFunc<int, Cell>
        {
            public ConstantColumn constC;

            [DebuggerNonUserCode]
            internal ConstantLabel(ConstantColumn column) : base()
            {
                constC = column;
            }

            public override Cell Invoke(int labelIndex) => constC.Constant;
        }

        /// <summary>
        /// Sends every row to label 0, the only label of a constant column.
        /// </summary>
        [Serializable]
        internal sealed class ZeroLabelIndex : FSharpFunc<int, int>
        {
            [DebuggerNonUserCode]
            internal ZeroLabelIndex() : base()
            {
            }

            public override int Invoke(int row) => 0;
        }

        /// <summary>
        /// Per-group body of aggregate: folds each row's data cell into the accumulator at
        /// [label][group].
        /// </summary>
        [Serializable]
        internal sealed class AggregateGroups<T> : OptimizedClosures.FSharpFunc<int, int[], Unit>
        {
            public CancellationToken token;

            public Field dataField;

            public LabelsInfo labelsInfo;

            public Func<T, Cell, T> aggrFun;

            public T[][] newDataColumns;

            [DebuggerNonUserCode]
            internal AggregateGroups(CancellationToken token, Field dataField, LabelsInfo labelsInfo, Func<T, Cell, T> aggrFun, T[][] newDataColumns) : base()
            {
                this.token = token;
                this.dataField = dataField;
                this.labelsInfo = labelsInfo;
                this.aggrFun = aggrFun;
                this.newDataColumns = newDataColumns;
            }

            /// <summary>
            /// Cancellation is checked once per group, before its rows, so a long group runs to the
            /// end once started.
            /// </summary>
            public override Unit Invoke(int groupIndex, int[] rows)
            {
                token.ThrowIfCancellationRequested();

                for (int i = 0; i < rows.Length; ++i)
                {
                    int row = rows[i];
                    var labelIndex = labelsInfo.indexOf.Invoke(row);
                    var cell = dataField[row];
                    // The row decides the column through its label and the group decides the slot;
                    // rows of one group with the same label are folded in row order.
                    newDataColumns[labelIndex][groupIndex] = aggrFun(newDataColumns[labelIndex][groupIndex], cell);
                }
                return null;
            }
        }

        /// <summary>
        /// Turns one label's Nullable&lt;T&gt;[] column, such as an inner array from aggregate,
        /// into a named field through a ProtoColumn.
        /// </summary>
        [Serializable]
        internal sealed class ToProtoField<T> : OptimizedClosures.FSharpFunc<int, Nullable<T>[], Tuple<Cell, Field>>
                where T : struct
        {
            public Action<ProtoColumn, Nullable<T>> addToProtoColumnFn;

            public LabelsInfo labelsInfo;

            [DebuggerNonUserCode]
            internal ToProtoField(Action<ProtoColumn, Nullable<T>> addToProtoColumnFn, LabelsInfo labelsInfo) : base()
            {
                this.addToProtoColumnFn = addToProtoColumnFn;
                this.labelsInfo = labelsInfo;
            }

            /// <summary>
            /// The field takes its name from the label's ToString, and the pair keeps the original
            /// label cell alongside.
            /// </summary>
            public override Tuple<Cell, Field> Invoke(int labelIndex, Nullable<T>[] values)
            {
                Cell label = labelsInfo.labelAt.Invoke(labelIndex);
                string name = label.ToString();
                // Capacity is the number of values; every value, null included, adds exactly one
                // entry, so the field has one row per group.
                ProtoColumn protoColumn = new ProtoColumn(name, new MetaColumn(name), FSharpOption<int>.Some(values.Length));

                for (int i = 0; i < values.Length; ++i)
                {
                    addToProtoColumnFn(protoColumn, values[i]);
                }

                return new Tuple<Cell, Field>(label, protoColumn.ToField());
            }
        }

        /// <summary>
        /// Per-group body of pivotFirst: keeps, per label, the first data cell found among the
        /// group's rows.
        /// </summary>
        [Serializable]
        internal sealed class FirstValueGroups : OptimizedClosures.FSharpFunc<int, int[], Unit>
        {
            public CancellationToken token;

            public Field dataField;

            public LabelsInfo labelsInfo;

            public Cell[][] newDataColumns;

            [DebuggerNonUserCode]
            internal FirstValueGroups(CancellationToken token, Field dataField, LabelsInfo labelsInfo, Cell[][] newDataColumns) : base()
            {
                this.token = token;
                this.dataField = dataField;
                this.labelsInfo = labelsInfo;
                this.newDataColumns = newDataColumns;
            }

            /// <summary>
            /// Checks cancellation once per group, then scans rows in their order in the group.
            /// </summary>
            public override Unit Invoke(int groupIndex, int[] rows)
            {
                token.ThrowIfCancellationRequested();

                for (int i = 0; i < rows.Length; ++i)
                {
                    int row = rows[i];
                    var labelIndex = labelsInfo.indexOf.Invoke(row);
                    Cell current = newDataColumns[labelIndex][groupIndex];

                    // A slot is written only while it still equals Cell.Nothing; if the data cell
                    // itself is Nothing the slot stays open, so a later row with the same label
                    // can fill it.
                    if (current.Equals(Cell.Nothing, LanguagePrimitives.GenericEqualityComparer))
                    {
                        newDataColumns[labelIndex][groupIndex] = dataField[row];
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Compresses one label's cell array into a column and names the resulting field after the
        /// label's text.
        /// </summary>
        [Serializable]
        internal sealed class ToCompressedField : OptimizedClosures.FSharpFunc<int, Cell[], Tuple<Cell, Field>>
        {
            public CancellationToken token;

            public LabelsInfo labelsInfo;

            [DebuggerNonUserCode]
            internal ToCompressedField(CancellationToken token, LabelsInfo labelsInfo) : base()
            {
                this.token = token;
                this.labelsInfo = labelsInfo;
            }

            public override Tuple<Cell, Field> Invoke(int labelIndex, Cell[] cells)
            {
                Cell label = labelsInfo.labelAt.Invoke(labelIndex);
                string name = label.ToString();
                // The token is passed on so compression of large columns can be cancelled too.
                ColumnBase column = Compression.compressCells(token, cells);

                return new Tuple<Cell, Field>(label, new Field(name, column));
            }
        }

        /// <summary>
        /// Builds one accumulator array per label for aggregate; the label index only selects which
        /// array, not its size.
        /// </summary>
        [Serializable]
        internal sealed class CreateAggregateColumn<T> : FSharpFunc<int, T[]>
        {
            public int[][] groups;

            [DebuggerNonUserCode]
            internal CreateAggregateColumn(int[][] groups) : base()
            {
                this.groups = groups;
            }

            /// <summary>
            /// Fills with default(T); for Nullable types that is null, which the numeric folds read
            /// as no value yet.
            /// </summary>
            public override T[] Invoke(int labelIndex) => ArrayModule.ZeroCreate<T>(groups.Length);
        }

        [Serializable]
        internal sealed class CreateCellColumn : FSharpFunc<int, Cell[]>
        {
            public int[][] groups;

            [DebuggerNonUserCode]
            internal CreateCellColumn(int[][] groups) : base()
            {
                this.groups = groups;
            }

            /// <summary>
            /// One Cell.Nothing per group, the empty marker FirstValueGroups looks for.
            /// </summary>
            public override Cell[] Invoke(int labelIndex) => ArrayModule.Create(groups.Length, Cell.Nothing);
        }

        /// <summary>
        /// Fold for sums: non-number cells are skipped, so the result stays null when a group has
        /// no numbers for that label.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal static class SumNumbers
        {
            internal static Nullable<decimal> Apply(Nullable<decimal> accumulator, Cell cell)
            {
                // Tag 4 is the Number case, as the cast below shows.
                if (cell.Tag == 4)
                {
                    var number = (Cell.Number)cell;
                    decimal amount = number.Item;
                    decimal value;
                    Nullable<decimal> current = accumulator;
                    // The first number replaces null, later ones add: null, 3, 4 gives 7; decimal
                    // addition throws OverflowException beyond decimal's range.
                    value = current.HasValue ? (current.GetValueOrDefault() + amount) : amount;
                    var result = new Nullable<decimal>(value);
                    return result;
                }
                else
                {
                    return accumulator;
                }
            }
        }

        /// <summary>
        /// Fold for the smallest number; non-number cells leave the accumulator as it is.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal static class MinNumber
        {
            internal static Nullable<decimal> Apply(Nullable<decimal> accumulator, Cell cell)
            {
                if (cell.Tag == 4)
                {
                    var number = (Cell.Number)cell;
                    decimal amount = number.Item;
                    decimal value;
                    Nullable<decimal> n = accumulator;
                    // Keeps the accumulator only when strictly smaller; on a tie the new amount is
                    // used, which has the same value.
                    value = n.HasValue ? (n.GetValueOrDefault() < amount ? n.GetValueOrDefault() : amount) : amount;
                    var result = new Nullable<decimal>(value);
                    return result;
                }
                else
                {
                    return accumulator;
                }
            }
        }

        /// <summary>
        /// Fold for the largest number; non-number cells leave the accumulator as it is.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal static class MaxNumber
        {
            internal static Nullable<decimal> Apply(Nullable<decimal> accumulator, Cell cell)
            {
                if (cell.Tag == 4)
                {
                    var number = (Cell.Number)cell;
                    decimal amount = number.Item;
                    decimal value;
                    Nullable<decimal> n = accumulator;
                    // Takes the new amount only when it is strictly larger; null, 5, 2, 9 gives 9.
                    value = n.HasValue ? (n.GetValueOrDefault() < amount ? amount : n.GetValueOrDefault()) : amount;
                    var result = new Nullable<decimal>(value);
                    return result;
                }
                else
                {
                    return accumulator;
                }
            }
        }

        /// <summary>
        /// Fold for counts: every cell except tags 0 and 1 adds one.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal static class CountValues
        {
            internal static Nullable<int> Apply(Nullable<int> accumulator, Cell cell)
            {
                // Tag 0 is the Error case; tag 0 and tag 1 cells are not counted and the
                // accumulator passes through unchanged.
                switch (cell.Tag)
                {
                    case 0:
                    case 1:
                        {
                            return accumulator;
                        }
                    default:
                        {
                            int value;
                            Nullable<int> n = accumulator;
                            // The first counted cell gives 1 and each further one adds 1; a group
                            // with none stays null and becomes an empty cell through
                            // addNullableInt.
                            value = n.HasValue ? (n.GetValueOrDefault() + 1) : 1;
                            var result = new Nullable<int>(value);
                            return result;
                        }
                }
            }
        }

        /// <summary>
        /// Selects the label cell from a (label, field) pair.
        /// </summary>
        [Serializable]
        internal sealed class LabelOfPair : FSharpFunc<Tuple<Cell, Field>, Cell>
        {
            [DebuggerNonUserCode]
            internal LabelOfPair() : base()
            {
            }

            public override Cell Invoke(Tuple<Cell, Field> pair) => pair.Item1;
        }

        /// <summary>
        /// Error cells have tag 0; used to search the label vocabulary in ensureNoErrorLabels.
        /// </summary>
        [Serializable]
        internal sealed class IsErrorCell : FSharpFunc<Cell, bool>
        {
            [DebuggerNonUserCode]
            internal IsErrorCell() : base()
            {
            }

            public override bool Invoke(Cell cell) => cell.Tag == 0;
        }

        /// <summary>
        /// Reads the message of an Error cell; in this file it only receives cells that IsErrorCell
        /// already matched.
        /// </summary>
        [Serializable]
        internal sealed class ErrorText : FSharpFunc<Cell, string>
        {
            [DebuggerNonUserCode]
            internal ErrorText() : base()
            {
            }

            public override string Invoke(Cell cell)
            {
                if (cell.Tag == 0)
                {
                    var text = ((Cell.Error) cell).Item;
                    return text;
                }
                else
                {
                    // Non-error cells go to Helper.systemfail with ErrorStrings.guessItFailed.
                    return Helper.systemfail<string>(ylHQSz.xpa(ErrorStrings.guessItFailed));
                }
            }
        }

        /// <summary>
        /// Applied only when an error label was found; it always throws.
        /// </summary>
        [Serializable]
        internal sealed class FailOnErrorLabel : FSharpFunc<string, Unit>
        {
            [DebuggerNonUserCode]
            internal FailOnErrorLabel() : base()
            {
            }

            /// <summary>
            /// Formats the error text into the ErrorStrings.pivotColLooseValue message and throws
            /// it as a plain Exception.
            /// </summary>
            public override Unit Invoke(string errorText)
            {
                string message = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(
                            new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(
                                    ylHQSz.xpa(ErrorStrings.pivotColLooseValue)))
                        .Invoke(errorText);

                throw new Exception(message);
            }
        }
    }
}
