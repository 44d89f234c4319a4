/*
 * Fills the values of a new running-total column: running aggregates, percent of running total,
 * and dense or standard ranks. Ranking works on a compressed column, where Vector maps each row to
 * a vocabulary index and Vocabulary holds the cells those indices point to. Rows are sorted by
 * their vocabulary cells, ascending or descending, and then walked in that order, with the rank
 * state carried between rows in F# reference cells. Aggregates and percentages walk the given row
 * indices in order and carry the running value from one row to the next. Small closure classes
 * turn these methods into curried F# functions, AggregationType tags which kind of target array
 * such a function fills, and GetOutputFields builds the output field list.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.FSContracts;
using System;
using System.Threading;

namespace Morph.Engine
{
    internal static partial class RunningTotal
    {
        /// <summary>
        /// Ranks one row within rows already visited in sorted order, with a rank that has no gaps.
        /// The row's vocabulary index g is compared with the index of the row before it, and equal
        /// indices count as equal values: a repeat keeps the current rank and a new index raises it
        /// by one. Example: indices 5, 5, 7 in that order get ranks 1, 1, 2. A row whose vocabulary
        /// cell is not significant gets no rank, and its slot in nums keeps whatever it held.
        /// </summary>
        internal static void DenseRankRow(Nullable<int>[] nums, CompressedColumn column, FSharpRef<int> lastIndex, FSharpRef<int> rankValue, int row)
        {
            ulong f = (ulong)row;
            int g = column.Vector[f];
            if (Cell.IsSignificant(column.Vocabulary[g]))
            {
                if (g == lastIndex.contents)
                {
                    nums[row] = new Nullable<int>(rankValue.contents);
                }
                else
                {
                    rankValue.contents = rankValue.contents + 1;
                    nums[row] = new Nullable<int>(rankValue.contents);
                }
            }
            // This is recorded even for a row that got no rank, so the next row is always compared
            // with the row just before it in the walk.
            lastIndex.contents = g;
        }

        /// <summary>
        /// Ranks rows in the order given, so the caller must sort them first; lastIndex and
        /// rankValue are shared by every DenseRankRow call, which is how the rank carries from row
        /// to row.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        internal static void DenseRank(Nullable<int>[] nums, CompressedColumn column, int[] row)
        {
            // The rank starts at 0 and the previous index at -1, which no row has. The first
            // distinct index is ranked 1 after the increment.
            FSharpRef<int> lastIndex = new FSharpRef<int>(-1);
            FSharpRef<int> rankValue = new FSharpRef<int>(0);
            if (row == null)
            {
                throw new ArgumentNullException(fp.cja(-1604468466));
            }
            for (int index = 0; index < row.Length; index++)
            {
                DenseRankRow(nums, column, lastIndex, rankValue, row[index]);
            }
        }

        /// <summary>
        /// Ranks one row with a rank that leaves gaps after ties. rankValue is the position the
        /// next significant row takes, and lastRank is the rank of the current run of equal
        /// indices. A repeated index reuses lastRank but still uses up a position, while a new
        /// index takes its position as its rank. Example: indices 5, 5, 7 get ranks 1, 1, 3. A row
        /// whose cell is not significant gets no rank and uses up no position.
        /// </summary>
        internal static void StandardRankRow(Nullable<int>[] nums, CompressedColumn column, FSharpRef<int> lastRank, FSharpRef<int> rankValue, FSharpRef<int> lastIndex, int row)
        {
            ulong h = (ulong)row;
            int g = column.Vector[h];
            if (Cell.IsSignificant(column.Vocabulary[g]))
            {
                if (g == lastIndex.contents)
                {
                    nums[row] = new Nullable<int>(lastRank.contents);
                    rankValue.contents = rankValue.contents + 1;
                }
                else
                {
                    nums[row] = new Nullable<int>(rankValue.contents);
                    lastRank.contents = rankValue.contents;
                    rankValue.contents = rankValue.contents + 1;
                }
            }
            lastIndex.contents = g;
        }

        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        internal static void StandardRank(Nullable<int>[] nums, CompressedColumn column, int[] row)
        {
            // Position starts at 1, and lastIndex starts at -1, which is never a valid vocabulary
            // index, so the first significant row always starts a new run and gets rank 1.
            FSharpRef<int> lastRank = new FSharpRef<int>(0);
            FSharpRef<int> rankValue = new FSharpRef<int>(1);
            FSharpRef<int> lastIndex = new FSharpRef<int>(-1);
            if (row == null)
            {
                throw new ArgumentNullException(fp.cja(-1604468466));
            }
            // Order matters here as well, because ties are found only between neighbouring rows in
            // this walk.
            for (int index = 0; index < row.Length; index++)
            {
                StandardRankRow(nums, column, lastRank, rankValue, lastIndex, row[index]);
            }
        }

        /// <summary>
        /// Maps a ranking type to a curried ranker that takes a target array, a column and rows.
        /// Both rankers are shared instances with no state of their own, and any other ranking type
        /// is passed to Helper.systemfail.
        /// </summary>
        internal static FSharpFunc<Nullable<int>[], FSharpFunc<CompressedColumn, FSharpFunc<int[], Unit>>> GetRankingFunction(RankingType t)
        {
            if (t == RankingType.DenseRankingByValue)
            {
                return DenseRankFunc.Instance;
            }
            else if (t == RankingType.StandardRankingByValue)
            {
                return StandardRankFunc.Instance;
            }
            else
            {
                return Helper.systemfail<FSharpFunc<Nullable<int>[], FSharpFunc<CompressedColumn, FSharpFunc<int[], Unit>>>>(fp.cja(-1604497946));
            }
        }

        /// <summary>
        /// One step of a running aggregate. The step function combines the running value with this
        /// row's cell from the target field, and the result goes into the shared reference and into
        /// this row's target slot. Each row therefore shows the aggregate of itself and of all rows
        /// before it in the walk.
        /// </summary>
        internal static void AggregateRow<T>(Nullable<T>[] targetCells, Func<Nullable<T>, Cell, Nullable<T>> action, Field targetField, FSharpRef<Nullable<T>> aggregate, int row)
            where T : struct
        {
            aggregate.contents = action.Invoke(aggregate.contents, targetField[row]);
            targetCells[row] = aggregate.contents;
        }

        /// <summary>
        /// The running value starts with no value, so the step function sees null on the first row.
        /// With Counter.Count as the step, three counted cells in a row get 1, 2 and 3.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
        internal static void Aggregate<T>(Nullable<T>[] targetCells, Func<Nullable<T>, Cell, Nullable<T>> action, Field targetField, int[] row)
            where T : struct
        {
            FSharpRef<Nullable<T>> aggregate = new FSharpRef<Nullable<T>>(new Nullable<T>());
            if (row == null)
            {
                throw new ArgumentNullException(fp.cja(-1604468466));
            }
            for (int index = 0; index < row.Length; index++)
            {
                AggregateRow<T>(targetCells, action, targetField, aggregate, row[index]);
            }
        }

        /// <summary>
        /// For each number row, writes the running sum up to that row divided by the total of all
        /// number rows in indices. Example: values 2, a text cell, then 3 give a total of 5. The
        /// first row gets 0.4, the text row is left as it was, and the last row gets 1.0.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        internal static void PercentOfRunningTotal(Field targetField, Cell[] cells, int[] indices)
        {
            // First pass: adds up the number cells. The result stays null when indices holds no
            // number cell.
            Nullable<decimal> sum = ArrayModule.Fold<int, Nullable<decimal>>((FSharpFunc<Nullable<decimal>, FSharpFunc<int, Nullable<decimal>>>)(new NumberSumFolder(targetField)), (Nullable<decimal>)(new Nullable<decimal>()), indices);
            FSharpOption<decimal> choice = sum.HasValue ? FSharpOption<decimal>.Some(sum.Value) : null;
            // With no number cells nothing is written, and cells keeps its previous contents.
            if (choice == null)
            {
            }
            else
            {
                FSharpOption<decimal> instance = choice;
                // A zero total gives every row in indices the same error cell, number or not, so
                // no division by zero is tried.
                if (instance.Value == 0M)
                {
                    Cell empty = Cell.NewError(fp.cja(-1604497923));
                    if (indices == null)
                    {
                        throw new ArgumentNullException(fp.cja(-1604468466));
                    }
                    for (int index = 0; index < indices.Length; index++)
                    {
                        cells[indices[index]] = empty;
                    }
                }
                else
                {
                    decimal sum2 = instance.Value;
                    // Second pass: the fold's return value is thrown away, because the folder
                    // writes each percentage into cells as it goes.
                    ArrayModule.Fold<int, decimal>((FSharpFunc<decimal, FSharpFunc<int, decimal>>)(new PercentOfTotalFolder(targetField, cells, sum2)), 0M, indices);
                }
            }
        }

        /// <summary>
        /// Orders two rows by their vocabulary cells. Each row key is converted to a ulong with
        /// ExplicitDynamic before it indexes the vector. Equal vocabulary indices return 0 without
        /// comparing the cells.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        internal static int CompareByColumn<TLeft, TRight>(CompressedColumn column, TLeft left, TRight right)
        {
            int a2 = column.Vector[LanguagePrimitives.ExplicitDynamic<TLeft, ulong>(left)];
            int num1 = column.Vector[LanguagePrimitives.ExplicitDynamic<TRight, ulong>(right)];
            int result;
            if (a2 == num1)
            {
                result = 0;
            }
            else
            {
                result = column.Vocabulary[a2].CompareTo(column.Vocabulary[num1]);
            }
            return result;
        }

        /// <summary>
        /// Same ordering as CompareByColumn, except that the caller supplies the functions that
        /// turn each key into a vector position.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        internal static int CompareByColumnWith<TLeft, TRight>(FSharpFunc<TLeft, ulong> f2v1, FSharpFunc<TRight, ulong> f2v2, CompressedColumn column, TLeft left, TRight right)
        {
            int a2 = column.Vector[f2v1.Invoke(left)];
            int num1 = column.Vector[f2v2.Invoke(right)];
            int result;
            if (a2 == num1)
            {
                result = 0;
            }
            else
            {
                result = column.Vocabulary[a2].CompareTo(column.Vocabulary[num1]);
            }
            return result;
        }

        /// <summary>
        /// The action's properties give the field list and the row count. With no rows, the new
        /// column is an empty constant column, and Append returns a new array, so the original
        /// field list is not changed. Every other case goes to ela together with the context's
        /// cancellation token.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        internal static Field[] GetOutputFields(EvaluationContext context, RunningTotalAction action)
        {
            Tuple<Dataset, Field[], int> properties = action.Properties;
            int rowCount = properties.Item3;
            Field[] fields = properties.Item2;
            CancellationToken cancellationToken = context.CancellationToken;
            if (rowCount == 0)
            {
                Field newField = new Field(action.NewColumnName, ConstantColumn.empty);
                return ArrayModule.Append<Field>(fields, new Field[] { newField });
            }
            return ela(action, rowCount, fields, cancellationToken, null);
        }

        /// <summary>
        /// A tagged union of the aggregation kinds. Tag 0 holds a number function, 1 an int
        /// function, 2 a cell function and 3 is Null with no function. Each function takes the
        /// target array first and the rows second.
        /// </summary>
        [Serializable]
        internal class AggregationType
        {
            internal readonly int _tag;

            /// <summary>
            /// Null carries no data, so every use shares this one instance.
            /// </summary>
            internal static readonly AggregationType Null_ = new AggregationType(3);

            internal AggregationType(int _tag)
            {
                this._tag = _tag;
            }

            internal static AggregationType NewNumberAggregation(FSharpFunc<Nullable<decimal>[], FSharpFunc<int[], Unit>> item)
            {
                return new NumberAggregation(item);
            }

            internal bool IsNumberAggregation
            {
                get
                {
                    return this._tag == 0;
                }
            }

            internal static AggregationType NewIntAggregation(FSharpFunc<Nullable<int>[], FSharpFunc<int[], Unit>> item)
            {
                return new IntAggregation(item);
            }

            internal bool IsIntAggregation
            {
                get
                {
                    return this._tag == 1;
                }
            }

            internal static AggregationType NewCellAggregation(FSharpFunc<Cell[], FSharpFunc<int[], Unit>> item)
            {
                return new CellAggregation(item);
            }

            internal bool IsCellAggregation
            {
                get
                {
                    return this._tag == 2;
                }
            }

            internal static AggregationType Null
            {
                get
                {
                    return Null_;
                }
            }

            internal bool IsNull
            {
                get
                {
                    return this._tag == 3;
                }
            }

            internal int Tag
            {
                get
                {
                    return this._tag;
                }
            }

            [Serializable]
            internal sealed class CellAggregation : AggregationType
            {
                internal readonly FSharpFunc<Cell[], FSharpFunc<int[], Unit>> item;

                internal CellAggregation(FSharpFunc<Cell[], FSharpFunc<int[], Unit>> item)
                    :
                    base(2)
                {
                    this.item = item;
                }

                internal FSharpFunc<Cell[], FSharpFunc<int[], Unit>> CellAggregation_Field0
                {
                    get
                    {
                        return this.item;
                    }
                }
            }

            [Serializable]
            internal sealed class IntAggregation : AggregationType
            {
                internal readonly FSharpFunc<Nullable<int>[], FSharpFunc<int[], Unit>> item;

                internal IntAggregation(FSharpFunc<Nullable<int>[], FSharpFunc<int[], Unit>> item)
                    :
                    base(1)
                {
                    this.item = item;
                }

                internal FSharpFunc<Nullable<int>[], FSharpFunc<int[], Unit>> IntAggregation_Field0
                {
                    get
                    {
                        return this.item;
                    }
                }
            }

            [Serializable]
            internal sealed class NumberAggregation : AggregationType
            {
                internal readonly FSharpFunc<Nullable<decimal>[], FSharpFunc<int[], Unit>> item;

                internal NumberAggregation(FSharpFunc<Nullable<decimal>[], FSharpFunc<int[], Unit>> item)
                    :
                    base(0)
                {
                    this.item = item;
                }

                internal FSharpFunc<Nullable<decimal>[], FSharpFunc<int[], Unit>> NumberAggregation_Field0
                {
                    get
                    {
                        return this.item;
                    }
                }
            }
        }

        /// <summary>
        /// A step function for Aggregate that counts cells as it goes.
        /// </summary>
        internal static class Counter
        {
            /// <summary>
            /// Cells with tag 0 or 1 leave the count as it is, and any other cell adds one. A null
            /// count becomes 1, so the first counted cell gives 1, and rows before it keep no
            /// count.
            /// </summary>
            internal static Nullable<int> Count(Nullable<int> count, Cell cell)
            {
                if (cell.Tag == 0 || cell.Tag == 1)
                {
                    return count;
                }
                return new Nullable<int>(count.HasValue ? count.Value + 1 : 1);
            }
        }

        /// <summary>
        /// Wraps DenseRank as a three-argument F# function. It has no state, so one instance is
        /// enough. It returns null because F# represents unit as null.
        /// </summary>
        [Serializable]
        internal sealed class DenseRankFunc : OptimizedClosures.FSharpFunc<Nullable<int>[], CompressedColumn, int[], Unit>
        {
            internal DenseRankFunc() { }

            internal static readonly DenseRankFunc Instance = new DenseRankFunc();

            public override Unit Invoke(Nullable<int>[] targetCells, CompressedColumn dictionaryCol, int[] rows)
            {
                RunningTotal.DenseRank(targetCells, dictionaryCol, rows);
                return null;
            }
        }

        /// <summary>
        /// Wraps StandardRank in the same way that DenseRankFunc wraps DenseRank.
        /// </summary>
        [Serializable]
        internal sealed class StandardRankFunc : OptimizedClosures.FSharpFunc<Nullable<int>[], CompressedColumn, int[], Unit>
        {
            internal StandardRankFunc() { }

            internal static readonly StandardRankFunc Instance = new StandardRankFunc();

            public override Unit Invoke(Nullable<int>[] targetCells, CompressedColumn dictionaryCol, int[] rows)
            {
                RunningTotal.StandardRank(targetCells, dictionaryCol, rows);
                return null;
            }
        }

        /// <summary>
        /// The fold step for the total in PercentOfRunningTotal, reading cells from the captured
        /// target field.
        /// </summary>
        [Serializable]
        internal sealed class NumberSumFolder : OptimizedClosures.FSharpFunc<Nullable<decimal>, int, Nullable<decimal>>
        {
            public Field _targetField;

            internal NumberSumFolder(Field targetField)
                :
                base()
            {
                this._targetField = targetField;
            }

            /// <summary>
            /// Number cells (tag 4) add to the sum; other rows leave it unchanged, so rows without
            /// a number give no sum.
            /// </summary>
            public override Nullable<decimal> Invoke(Nullable<decimal> sum, int index)
            {
                Cell number = this._targetField[index];
                if (number.Tag == 4)
                {
                    decimal value = ((Cell.Number)number).Item;
                    // The first number seen starts the sum, and later numbers add to it.
                    return sum.HasValue ? new Nullable<decimal>(sum.Value + value) : new Nullable<decimal>(value);
                }
                return sum;
            }
        }

        /// <summary>
        /// The fold step for the second pass of PercentOfRunningTotal. The accumulator is the
        /// running sum of number cells, and _sum is the nonzero total from the first pass.
        /// </summary>
        [Serializable]
        internal sealed class PercentOfTotalFolder : OptimizedClosures.FSharpFunc<decimal, int, decimal>
        {
            public Field _targetField;

            public Cell[] _cells;

            public decimal _sum;

            internal PercentOfTotalFolder(Field targetField, Cell[] cells, decimal sum)
                :
                base()
            {
                this._targetField = targetField;
                this._cells = cells;
                this._sum = sum;
            }

            public override decimal Invoke(decimal value, int index)
            {
                Cell number = this._targetField[index];
                if (number.Tag == 4)
                {
                    decimal number_ = ((Cell.Number)number).Item;
                    decimal result = value + number_;
                    // Writes running sum divided by total. With a total of 5 and a running sum of
                    // 2 the cell becomes 0.4, and at the last number row it becomes 1.
                    this._cells[index] = Cell.NewNumber((decimal)(result / this._sum));
                    return result;
                }
                else
                {
                    // Rows that are not numbers leave the running sum and their own cell
                    // unchanged.
                    return value;
                }
            }
        }

        /// <summary>
        /// Builds an ascending ranker. Once it is given the target rank array, it returns a
        /// function of rows that sorts them from the lowest vocabulary cell upward and then ranks
        /// them, so the lowest value gets rank 1.
        /// </summary>
        [Serializable]
        internal sealed class AscendingRankFunc : FSharpFunc<Nullable<int>[], FSharpFunc<int[], Unit>>
        {
            public RunningTotalAction action;

            public CompressedColumn column;

            internal AscendingRankFunc(RunningTotalAction action, CompressedColumn column)
                :
                base()
            {
                this.action = action;
                this.column = column;
            }

            public override FSharpFunc<int[], Unit> Invoke(Nullable<int>[] rankCells)
            {
                FSharpFunc<int, FSharpFunc<int, int>> comparer = new AscendingRowComparer(column);
                FSharpFunc<int[], int[]> sorter = new AscendingRowSorter(comparer);
                // The ranking type is read from the action each time Invoke runs. The target array
                // and the column are fixed here, which leaves a function of the rows alone.
                FSharpFunc<int[], Unit> rank = FSharpFunc<Nullable<int>[], CompressedColumn>.InvokeFast<FSharpFunc<int[], Unit>>(RunningTotal.GetRankingFunction(action.RankingType), rankCells, column);
                return new AscendingSortThenRank(sorter, rank);
            }
        }

        /// <summary>
        /// Compares two rows by vocabulary cell in ascending order, returning 0 at once when both
        /// map to the same vocabulary index.
        /// </summary>
        [Serializable]
        internal sealed class AscendingRowComparer : OptimizedClosures.FSharpFunc<int, int, int>
        {
            public CompressedColumn column;

            internal AscendingRowComparer(CompressedColumn column)
                :
                base()
            {
                this.column = column;
            }

            public override int Invoke(int left, int right)
            {
                int leftIndex = column.Vector[(ulong)left];
                int rightIndex = column.Vector[(ulong)right];
                if (leftIndex == rightIndex)
                {
                    return 0;
                }
                return column.Vocabulary[leftIndex].CompareTo(column.Vocabulary[rightIndex]);
            }
        }

        /// <summary>
        /// SortWith returns a new sorted array, so the caller's row array keeps its order.
        /// </summary>
        [Serializable]
        internal sealed class AscendingRowSorter : FSharpFunc<int[], int[]>
        {
            public FSharpFunc<int, FSharpFunc<int, int>> comparer;

            internal AscendingRowSorter(FSharpFunc<int, FSharpFunc<int, int>> comparer)
                :
                base()
            {
                this.comparer = comparer;
            }

            public override int[] Invoke(int[] rows)
            {
                return ArrayModule.SortWith<int>(comparer, rows);
            }
        }

        /// <summary>
        /// Sorts first and then ranks, an order the rankers depend on because they only compare
        /// neighbouring rows.
        /// </summary>
        [Serializable]
        internal sealed class AscendingSortThenRank : FSharpFunc<int[], Unit>
        {
            public FSharpFunc<int[], int[]> func1;

            public FSharpFunc<int[], Unit> func2;

            internal AscendingSortThenRank(FSharpFunc<int[], int[]> func1, FSharpFunc<int[], Unit> func2)
                :
                base()
            {
                this.func1 = func1;
                this.func2 = func2;
            }

            public override Unit Invoke(int[] rows)
            {
                return func2.Invoke(func1.Invoke(rows));
            }
        }

        /// <summary>
        /// Same as AscendingRankFunc but with the order reversed, so the highest value gets rank 1.
        /// </summary>
        [Serializable]
        internal sealed class DescendingRankFunc : FSharpFunc<Nullable<int>[], FSharpFunc<int[], Unit>>
        {
            public RunningTotalAction action;

            public CompressedColumn column;

            internal DescendingRankFunc(RunningTotalAction action, CompressedColumn column)
                :
                base()
            {
                this.action = action;
                this.column = column;
            }

            public override FSharpFunc<int[], Unit> Invoke(Nullable<int>[] rankCells)
            {
                FSharpFunc<int, FSharpFunc<int, int>> comparer = new DescendingRowComparer(column);
                FSharpFunc<int[], int[]> sorter = new DescendingRowSorter(comparer);
                FSharpFunc<int[], Unit> rank = FSharpFunc<Nullable<int>[], CompressedColumn>.InvokeFast<FSharpFunc<int[], Unit>>(RunningTotal.GetRankingFunction(action.RankingType), rankCells, column);
                return new DescendingSortThenRank(sorter, rank);
            }
        }

        [Serializable]
        internal sealed class DescendingRowComparer : OptimizedClosures.FSharpFunc<int, int, int>
        {
            public CompressedColumn column;

            internal DescendingRowComparer(CompressedColumn column)
                :
                base()
            {
                this.column = column;
            }

            /// <summary>
            /// Vector lookups are done for both rows before any comparison.
            /// </summary>
            public override int Invoke(int left, int right)
            {
                int rightIndex = column.Vector[(ulong)right];
                int leftIndex = column.Vector[(ulong)left];
                if (rightIndex == leftIndex)
                {
                    return 0;
                }
                // Comparing right against left reverses the order that AscendingRowComparer gives.
                return column.Vocabulary[rightIndex].CompareTo(column.Vocabulary[leftIndex]);
            }
        }

        [Serializable]
        internal sealed class DescendingRowSorter : FSharpFunc<int[], int[]>
        {
            public FSharpFunc<int, FSharpFunc<int, int>> comparer;

            internal DescendingRowSorter(FSharpFunc<int, FSharpFunc<int, int>> comparer)
                :
                base()
            {
                this.comparer = comparer;
            }

            public override int[] Invoke(int[] rows)
            {
                return ArrayModule.SortWith<int>(comparer, rows);
            }
        }

        [Serializable]
        internal sealed class DescendingSortThenRank : FSharpFunc<int[], Unit>
        {
            public FSharpFunc<int[], int[]> func1;

            public FSharpFunc<int[], Unit> func2;

            internal DescendingSortThenRank(FSharpFunc<int[], int[]> func1, FSharpFunc<int[], Unit> func2)
                :
                base()
            {
                this.func1 = func1;
                this.func2 = func2;
            }

            public override Unit Invoke(int[] rows)
            {
                return func2.Invoke(func1.Invoke(rows));
            }
        }

        /// <summary>
        /// Gives every row in rows rank 1, whatever its value and whether its cell is significant.
        /// </summary>
        [Serializable]
        internal sealed class ConstantRankFunc : OptimizedClosures.FSharpFunc<Nullable<int>[], int[], Unit>
        {
            internal ConstantRankFunc() { }

            internal static readonly ConstantRankFunc Instance = new ConstantRankFunc();

            public override Unit Invoke(Nullable<int>[] targetCells, int[] rows)
            {
                if (rows == null)
                {
                    throw new ArgumentNullException(fp.cja(-1604497965));
                }
                for (int index = 0; index < rows.Length; index++)
                {
                    targetCells[rows[index]] = new Nullable<int>(1);
                }
                return null;
            }
        }

        /// <summary>
        /// Binds a target field and an int step function, so that Aggregate becomes a function of
        /// the target array and the rows.
        /// </summary>
        [Serializable]
        internal sealed class IntAggregationFunc : OptimizedClosures.FSharpFunc<Nullable<int>[], int[], Unit>
        {
            public Field targetField;

            public Func<Nullable<int>, Cell, Nullable<int>> func;

            internal IntAggregationFunc(Field targetField, Func<Nullable<int>, Cell, Nullable<int>> func)
                :
                base()
            {
                this.targetField = targetField;
                this.func = func;
            }

            public override Unit Invoke(Nullable<int>[] targetCells, int[] rows)
            {
                RunningTotal.Aggregate<int>(targetCells, func, targetField, rows);
                return null;
            }
        }

        /// <summary>
        /// The decimal counterpart of IntAggregationFunc, used for number aggregates.
        /// </summary>
        [Serializable]
        internal sealed class NumberAggregationFunc : OptimizedClosures.FSharpFunc<Nullable<decimal>[], int[], Unit>
        {
            public Field targetField;

            public Func<Nullable<decimal>, Cell, Nullable<decimal>> func;

            internal NumberAggregationFunc(Field targetField, Func<Nullable<decimal>, Cell, Nullable<decimal>> func)
                :
                base()
            {
                this.targetField = targetField;
                this.func = func;
            }

            public override Unit Invoke(Nullable<decimal>[] targetCells, int[] rows)
            {
                RunningTotal.Aggregate<decimal>(targetCells, func, targetField, rows);
                return null;
            }
        }

        /// <summary>
        /// Binds a target field, so that PercentOfRunningTotal becomes a function of the cell array
        /// and the rows.
        /// </summary>
        [Serializable]
        internal sealed class PercentOfTotalFunc : OptimizedClosures.FSharpFunc<Cell[], int[], Unit>
        {
            public Field targetField;

            internal PercentOfTotalFunc(Field targetField)
                :
                base()
            {
                this.targetField = targetField;
            }

            public override Unit Invoke(Cell[] cells, int[] rows)
            {
                RunningTotal.PercentOfRunningTotal(targetField, cells, rows);
                return null;
            }
        }
    }
}
