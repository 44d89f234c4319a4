/*
 * Joins two row sets by an interval condition: each row of the first set is paired with every row
 * of the second set whose lower boundary is at or below the row's match value and whose upper
 * boundary is above it, optionally also requiring equal values in paired matching columns.
 * intervalMerge is the entry point; an empty second set just gets zero-created columns appended,
 * otherwise intervalMergeCore builds a list of (first-row, second-row) pairs through projectRows.
 * That one pair array then drives two parallel column rebuilds: decompress repeats first-set rows,
 * and compress pulls second-set values, where -1 marks an unmatched row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.FSContracts;
using RowHash = Morph.FSContracts.RowHash;

namespace Morph.Engine
{
    internal static class IntervalMerge
    {
        /// # Предикативное слияние
        internal static Field[] intervalMergeCore(IntervalMergeAction action, int n1, Field[] cols1, int n2, Field[] cols2, CancellationToken token, Field[] auxMatchColumns, Field[] involvedColumns)
        {
            // The hash table over the second set's key columns is built before scanning, so
            // projectRows can look up candidate rows by the hash of each first-set row's key
            // values.
            RowHash rowHash = RowHashModule.init(token, auxMatchColumns);

            Field[] matchColumns;
            if (action.AddDirectMatchingConditions)
            {
                NamePairCollection propColumnPairs = action.MatchingColumns;
                // Keeps pairs whose Name2 exists in cols2 and maps each to the cols1 field named
                // Name1, dropping pairs whose Name1 is absent; these columns are later compared
                // index by index with auxMatchColumns.
                matchColumns = propColumnPairs
                    .Where(pair => cols2.Any(x => string.Equals(x.Name, pair.Name2)))
                    .Select(pair => cols1.FirstOrDefault(x => string.Equals(x.Name, pair.Name1)))
                    .Where(x => x != null)
                    .ToArray();
            }
            else
            {
                // An empty key list makes projectRows fall back to testing every second-set row.
                matchColumns = new Field[0];
            }

            // The match value is read from the first set, while both interval boundaries are read
            // from the second set.
            Field matchColumn = DatasetModule.TrySelectField(action.MatchColumnName, cols1);
            Field lowerBoundaryColumn = DatasetModule.TrySelectField(action.LowerBoundaryColumnName, cols2);
            Field upperBoundaryColumn = DatasetModule.TrySelectField(action.UpperBoundaryColumnName, cols2);

            Tuple<int, int>[] projections;
            try
            {
                // projectRows is lazy, so ToArray is where the scan, its cancellation checks and
                // any out-of-memory failure actually happen; the array is shared by both rebuilds
                // below.
                projections = projectRows(n1, n2, token, auxMatchColumns, rowHash, matchColumns, matchColumn, lowerBoundaryColumn, upperBoundaryColumn).ToArray();
            }
            catch (OutOfMemoryException)
            {
                throw new Exception("???");
            }

            // Delay defers the parallel map over the first-set columns until the async job is run.
            FSharpAsync<Field[]> computeFilteringFields = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                FSharpFunc<Unit, FSharpAsync<Field[]>>.FromConverter(_ =>
                    ExtraTopLevelOperators.DefaultAsyncBuilder.Return(
                        ArrayModule.Parallel.Map(decompress<int>(token, projections), cols1))));

            FSharpAsync<Field[]> computeInvolvedFields = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                FSharpFunc<Unit, FSharpAsync<Field[]>>.FromConverter(_ =>
                    ExtraTopLevelOperators.DefaultAsyncBuilder.Return(
                        ArrayModule.Parallel.Map(compress<int>(action, token, projections), involvedColumns))));

            // Both deferred jobs are passed together to DatasetModule.RunSynchronously, whose
            // Field[] is the method's result.
            return DatasetModule.RunSynchronously(
                FSharpList<FSharpAsync<Field[]>>.Cons(computeFilteringFields,
                    FSharpList<FSharpAsync<Field[]>>.Cons(computeInvolvedFields,
                        FSharpList<FSharpAsync<Field[]>>.Empty)));
        }

        /// <summary>
        /// Yields (i, j) for every matching second-set row j of first-set row i, or a single (i,
        /// -1) when nothing matches, so every first-set row appears at least once. Example: row 0
        /// matching rows 3 and 7 and row 1 matching nothing gives (0,3), (0,7), (1,-1).
        /// </summary>
        private static IEnumerable<Tuple<int, int>> projectRows(int length, int auxRowNo, CancellationToken token, Field[] auxMatchColumns, RowHash hashTable, Field[] matchColumns, Field matchColumn, Field lowerBoundaryColumn, Field upperBoundaryColumn)
        {
            for (int i = 0; i < length; i++)
            {
                // Checked once per first-set row, during enumeration.
                token.ThrowIfCancellationRequested();
                int[] matches;
                if (matchColumns.Length > 0)
                {
                    // Equal hashes do not prove equal keys, so FindAll also applies the predicate,
                    // which rechecks key equality and then the interval.
                    int hashCode = DatasetModule.GetRowHash(i, matchColumns);
                    matches = hashTable.FindAll(involvesInterval(auxMatchColumns, matchColumns, matchColumn, lowerBoundaryColumn, upperBoundaryColumn, i), hashCode);
                }
                else // если нуль, то projection - список целиком
                {
                    // Without key columns every second-set row is tested, so the cost grows as n1
                    // times n2.
                    matches = rowsInInterval(auxRowNo, matchColumn, lowerBoundaryColumn, upperBoundaryColumn, i).ToArray();
                }

                if (matches.Length == 0)
                {
                    yield return new Tuple<int, int>(i, -1);
                }
                else
                {
                    foreach (int j in matches)
                    {
                        yield return new Tuple<int, int>(i, j);
                    }
                }
            }
        }

        /// <summary>
        /// Yields matching second-set indexes in ascending order from 0 to auxRowNo - 1.
        /// </summary>
        private static IEnumerable<int> rowsInInterval(int auxRowNo, Field matchColumn, Field lowerBoundaryColumn, Field upperBoundaryColumn, int i)
        {
            for (int j = 0; j < auxRowNo; j++)
            {
                if (involvesInterval(matchColumn, lowerBoundaryColumn, upperBoundaryColumn, i, j))
                {
                    yield return j;
                }
            }
        }

        /// <summary>
        /// Tests the half-open interval [lower, upper) with F# generic comparison on Cell: with
        /// boundaries 5 and 10, the value 5 matches and the value 10 does not. i indexes the match
        /// column and j the boundary columns.
        /// </summary>
        internal static bool involvesInterval(Field matchColumn, Field lowerBoundaryColumn, Field upperBoundaryColumn, int i, int j)
        {
            Cell value = matchColumn[i];
            if (LanguagePrimitives.HashCompare.GenericGreaterOrEqualIntrinsic<Cell>(value, lowerBoundaryColumn[j]))
            {
                return LanguagePrimitives.HashCompare.GenericLessThanIntrinsic<Cell>(value, upperBoundaryColumn[j]);
            }
            return false;
        }

        /// <summary>
        /// Builds the predicate for RowHash.FindAll, with row fixed as the first-set row and the
        /// argument i as the candidate second-set row. Key columns are compared pairwise and the
        /// loop stops at the first mismatch; only when all are equal, or there are none, is the
        /// interval test applied.
        /// </summary>
        internal static FSharpFunc<int, bool> involvesInterval(Field[] auxMatchColumns, Field[] matchColumns, Field matchColumn, Field lowerBoundaryColumn, Field upperBoundaryColumn, int row)
        {
            return FSharpFunc<int, bool>.FromConverter(i =>
            {
                int equals = 0;
                while (equals < matchColumns.Length
                       && matchColumns[equals][row].Equals(auxMatchColumns[equals][i], LanguagePrimitives.GenericEqualityComparer))
                {
                    equals++;
                }
                if (equals == matchColumns.Length)
                {
                    return involvesInterval(matchColumn, lowerBoundaryColumn, upperBoundaryColumn, row, i);
                }
                return false;
            });
        }

        /// <summary>
        /// Turns a constant column into a vector of column.Length entries, built with 1 when the
        /// vocabulary has two entries and its first has Tag 1, or with 0 when the single entry has
        /// Tag 1.
        /// </summary>
        internal static CompressedBitArray compressConstantColumnToVector(ConstantColumn column)
        {
            Cell[] vocabulary = column.GetVocabulary();
            if (vocabulary != null && vocabulary.Length == 2)
            {
                if (vocabulary[0].Tag == 1)
                {
                    return ColumnVectorBuilder.create(column.Length, 1).ToColumnVector();
                }
            }
            else if (vocabulary != null && vocabulary.Length == 1 && vocabulary[0].Tag == 1)
            {
                return ColumnVectorBuilder.create(column.Length, 0).ToColumnVector();
            }
            // Any other vocabulary, including null, a different length or a first Tag other than
            // 1, ends in systemfail.
            return Helper.systemfail<CompressedBitArray>("IntervalMerge: programming error");
        }

        /// <summary>
        /// Rebuilds a first-set column so that output row k holds the source row named by
        /// projection[k].Item1; Item2 is ignored. Example: pairs (0,3), (0,7), (1,-1) produce
        /// source rows 0, 0, 1.
        /// </summary>
        internal static FSharpFunc<Field, Field> decompress<T>(CancellationToken token, Tuple<int, T>[] projection)
        {
            return FSharpFunc<Field, Field>.FromConverter(field =>
            {
                Cell[] vocabulary = field.Column.GetVocabulary();
                ColumnBase column = field.Column;
                Tuple<bool, CompressedBitArray, bool> state;
                CompressedColumn compressed = column as CompressedColumn;
                if (compressed != null)
                {
                    state = new Tuple<bool, CompressedBitArray, bool>(compressed.IsVocabularyExact, compressed.Vector, compressed.HasNothing);
                }
                else
                {
                    ConstantColumn constant = column as ConstantColumn;
                    if (constant != null)
                    {
                        // A constant column counts as having an exact vocabulary and keeps its own
                        // HasNothing flag.
                        state = new Tuple<bool, CompressedBitArray, bool>(true, compressConstantColumnToVector(constant), constant.HasNothing);
                    }
                    else
                    {
                        state = Helper.systemfail<Tuple<bool, CompressedBitArray, bool>>("IntervalMerge: Illegal case of Column");
                    }
                }
                bool decompCol = state.Item1;
                CompressedBitArray oldVector = state.Item2;
                bool hasNothing = state.Item3;
                // The largest vocabulary index, vocabulary.Length - 1, bounds the codes; the
                // source column's exactness flag is passed on unchanged.
                CompressedBitArray vector = ColumnVector.mapFromArray<Tuple<int, T>>(decompCol, vocabulary.Length - 1,
                    FSharpFunc<Tuple<int, T>, int>.FromConverter(pair =>
                    {
                        token.ThrowIfCancellationRequested();
                        return oldVector[pair.Item1];
                    }),
                    projection);
                return new Field(field, new CompressedColumn(vocabulary, vector, hasNothing, decompCol));
            });
        }

        /// <summary>
        /// Rebuilds a second-set column so that output row k holds the source row named by
        /// projection[k].Item2, or code 0 when that index is -1; Item1 is ignored. The result is
        /// always marked inexact and passed through action.InvolvedField.
        /// </summary>
        internal static FSharpFunc<Field, Field> compress<T>(IntervalMergeAction action, CancellationToken token, Tuple<T, int>[] projection)
        {
            return FSharpFunc<Field, Field>.FromConverter(field =>
            {
                Cell[] vocabulary = field.Column.GetVocabulary();
                ColumnBase column = field.Column;
                CompressedBitArray oldVector;
                CompressedColumn compressed = column as CompressedColumn;
                if (compressed != null)
                {
                    oldVector = compressed.Vector;
                }
                else
                {
                    ConstantColumn constant = column as ConstantColumn;
                    if (constant != null)
                    {
                        oldVector = compressConstantColumnToVector(constant);
                    }
                    else
                    {
                        oldVector = Helper.systemfail<CompressedBitArray>("IntervalMerge: Illegal case of Column");
                    }
                }
                // The mapper captures this local, and it is read only after mapFromArray returns;
                // it becomes true if any output row is unmatched or takes code 0.
                bool hasNothing = false;
                CompressedBitArray vector = ColumnVector.mapFromArray<Tuple<T, int>>(false, vocabulary.Length - 1,
                    FSharpFunc<Tuple<T, int>, int>.FromConverter(pair =>
                    {
                        token.ThrowIfCancellationRequested();
                        int i = pair.Item2;
                        // -1 is the marker projectRows emits for a first-set row without a match.
                        if (i < 0)
                        {
                            hasNothing = true;
                            return 0;
                        }
                        int value = oldVector[i];
                        if (value == 0)
                        {
                            hasNothing = true;
                        }
                        return value;
                    }),
                    projection);
                return action.InvolvedField(new Field(field, new CompressedColumn(vocabulary, vector, hasNothing, false)));
            });
        }

        /// <summary>
        /// Reads both row sets and their counts from the action, builds the second-set key columns
        /// and the columns to carry over, then either handles an empty second set here or delegates
        /// to intervalMergeCore.
        /// </summary>
        internal static Field[] intervalMerge(EvaluationContext context, IntervalMergeAction action)
        {
            Tuple<Dataset, Field[], int> properties = action.Properties;
            int n1 = properties.Item3;
            Field[] columns1 = properties.Item2;
            Tuple<Dataset, Field[], int> properties2 = action.Properties2;
            int n2 = properties2.Item3;
            Field[] columns2 = properties2.Item2;
            CancellationToken token = context.CancellationToken;

            Field[] extraConditions; // дополнительные условия
            if (action.AddDirectMatchingConditions)
            {
                NamePairCollection propColumnPairs = action.MatchingColumns;
                // Mirrors the filter in intervalMergeCore from the other side: it keeps pairs
                // whose Name1 exists in columns1 and selects the columns2 field named Name2.
                extraConditions = propColumnPairs
                    .Where(pair => columns1.Any(x => string.Equals(x.Name, pair.Name1)))
                    .Select(pair => columns2.FirstOrDefault(x => string.Equals(x.Name, pair.Name2)))
                    .Where(x => x != null)
                    .ToArray();
            }
            else
            {
                extraConditions = new Field[0];
            }

            // TrySelectFields may give null; that case is rejected only on the empty-second-set
            // path below.
            Field[] columns = DatasetModule.TrySelectFields(action.Columns, columns2);

            // With no second-set rows there is nothing to project, so every first-set row is kept
            // as is.
            if (n2 == 0)
            {
                Field[] auxColumns = columns1;
                if (columns == null)
                {
                    throw new ArgumentNullException("IntervalMerge: no columns specified");
                }
                Field[] emptyColumns = new Field[columns.Length];
                for (int i = 0; i < emptyColumns.Length; i++)
                {
                    Field x = columns[i];
                    // Each carried column is zero-created with n1 rows under its own name, and
                    // these columns are appended after the unchanged first-set columns.
                    emptyColumns[i] = FieldModule.zeroCreate(n1, x.Name);
                }
                return ArrayModule.Append(auxColumns, emptyColumns);
            }

            return intervalMergeCore(action, n1, columns1, n2, columns2, token, extraConditions, columns);
        }
    }
}
