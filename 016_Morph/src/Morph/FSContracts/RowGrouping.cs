/*
 * Splits the rows of a table of code-compressed columns into groups whose codes match in every
 * column. groupColumns picks the route. With no columns, all rows form one group. With one column,
 * groupOneColumn bins rows directly by code. With more columns, getHashGroups buckets rows by
 * rowHash, then groupHashes runs recursiveDataSplit on each bucket, where compareColumnValus
 * confirms exact equality so that hash collisions are pulled apart. Every loop checks the shared
 * CancellationToken, so a cancel aborts with OperationCanceledException.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using static Microsoft.FSharp.Core.ByRefKinds;
using static Microsoft.FSharp.Core.LanguagePrimitives;
using static Microsoft.FSharp.Core.Operators;
using static Microsoft.FSharp.Core.OptimizedClosures;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using static Microsoft.FSharp.Core.Unit;
using System.Threading;
using Microsoft.FSharp.Collections;
using static Microsoft.FSharp.Collections.ListModule;
using static Microsoft.FSharp.Collections.SeqModule;

namespace Morph.FSContracts
{
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static class RowGrouping
    {
        /// <summary>
        /// Returns true when rows i and j hold the same code in every column. The scan stops at the
        /// first column that differs, and an empty dataset counts as equal. Both indices must be
        /// valid for each Vector.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1, 1 })]
        internal static bool compareColumnValus(global::Morph.FSContracts.CompressedColumn[] dataset, int i, int j)
        {
            int index = 0;
            while (true)
            {
                if (index < dataset.Length ? dataset[index].Vector[i] == dataset[index].Vector[j] : false)
                {
                    index = index + 1;
                }
                else
                {
                    break;
                }
            }
            return index == dataset.Length;
        }
        
        /// <summary>
        /// Peels one group at a time off seq: the head row plus every remaining row equal to it in
        /// all columns. It then loops on the leftover rows until seq is empty. Groups are consed
        /// onto acc, so they come out in reverse order of discovery. Example: seq [0;1;2;3] with
        /// rows 0,2 equal and 1,3 equal gives acc [[0;2]], then [[1;3];[0;2]]. When every row
        /// differs, the cost grows with the square of the bucket size.
        /// </summary>
        internal static FSharpList<FSharpList<int>> recursiveDataSplit(global::Morph.FSContracts.CompressedColumn[] dataset, CancellationToken token, FSharpList<int> seq, FSharpList<FSharpList<int>> acc)
        {
            while (true)
            {
                token.ThrowIfCancellationRequested();
                // A null TailOrNull means seq is the empty list, which ends the loop and returns
                // acc.
                if (seq.TailOrNull != null)
                {
                    int hd = seq.HeadOrDefault;
                    // Partition keeps the tail's order in both halves, so the head comes first in
                    // a group and its matches follow in seq order. The token is also checked on
                    // each comparison because a single partition can be long.
                    var partitioned_data = global::Microsoft.FSharp.Collections.ListModule.Partition<int>(FSharpFunc<int, bool>.FromConverter((x) =>
                        {
                            token.ThrowIfCancellationRequested();
                            return compareColumnValus(dataset, hd, x);
                        }), seq.TailOrNull);
                    FSharpList<int> other = partitioned_data.Item2;
                    FSharpList<int> first = partitioned_data.Item1;
                    // Both branches build the same shape; with no matches the group is just the
                    // head row on its own.
                    if (first.Length > 0)
                    {
                        var dataset_tmp = dataset;
                        var token_tmp = token;
                        var other_copy = other;
                        acc = FSharpList<FSharpList<int>>.Cons(FSharpList<int>.Cons(hd, first), acc);
                        seq = other_copy;
                        token = token_tmp;
                        dataset = dataset_tmp;
                        // continue stands in for a tail call: the loop restarts with the unmatched
                        // rows as the new seq.
                        continue;
                    }
                    else
                    {
                        var dataset_tmp = dataset;
                        var token_tmp = token;
                        var other_copy = other;
                        acc = FSharpList<FSharpList<int>>.Cons(FSharpList<int>.Cons(hd, FSharpList<int>.Empty), acc);
                        seq = other_copy;
                        token = token_tmp;
                        dataset = dataset_tmp;
                        continue;
                    }
                       
                }
                break;
            }
            return acc;
        }
        
        /// <summary>
        /// An empty seq yields no groups; otherwise the split starts from an empty accumulator.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1, 1 })]
        internal static FSharpList<FSharpList<int>> recursiveDataSplit(global::Morph.FSContracts.CompressedColumn[] dataset, CancellationToken token, FSharpList<int> seq)
        {
            if (seq.Length != 0)
            {
                return recursiveDataSplit(dataset, token, seq, FSharpList<FSharpList<int>>.Empty);
            }
            else
            {
                return FSharpList<FSharpList<int>>.Empty;
            }
        }
        
        /// <summary>
        /// Combines a row's codes from the last column to the first as hash = hash*2 + code +
        /// 631*column index, wrapping on overflow in an unchecked context. For codes 3 and 5 in
        /// columns 0 and 1: 0*2+5+631 = 636, then 636*2+3+0 = 1275. Distinct rows can share a hash,
        /// so the result only buckets rows.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
        internal static int rowHash(int rowIndex, global::Morph.FSContracts.CompressedColumn[] columns)
        {
            int hash = 0;
            var loopStart = columns.Length - 1;
            for (var i = loopStart; i >= 0; i--)
                hash = (hash << 1) + columns[i].Vector[rowIndex] + 631 * i;
            return hash;
        }
        
        /// <summary>
        /// Groups the rows of one column by code, with one bin per vocabulary entry. Each
        /// ColumnVector.iteri callback files its first argument under the bin named by its second,
        /// and bins that stay empty are filtered out. A code outside 0..Vocabulary.Length-1 throws
        /// IndexOutOfRangeException. The filter is lazy, but the bins are already filled when the
        /// sequence is returned.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
        public static global::System.Collections.Generic.IEnumerable<global::System.Collections.Generic.List<int>> groupOneColumn(CancellationToken token, CompressedColumn column)
        {
            int i;
            int length = column.Vocabulary.Length;
            List<int>[] bins;
            // A negative vocabulary length raises ArgumentException before anything is allocated.
            if (length < 0)
            {
                object[] arg1_9 = new object[3] { LanguagePrimitives.ErrorStrings.InputMustBeNonNegativeString, "//Users/devuser/RustroverProjects/RustroverProjects/RustroverProjects/test/RustroverProjects/RustroverProjects/RustroverProjects/RustroverProjects/RustroverProjects/test/RustroverProjects/Morph/RowUtil/RowUtil/RowUtil/morph3/RowUtil/FSContracts/Row.fs", length };
                string str = global::System.String.Format("{0}first{{C}}{{C}}{{C}}{{C}}{{C}}{{C}}fstest{{C}}local{{C}}roaster{{C}}files{{C}}csv{{C}}{{C}}{{C}}6-distributed-robust{{C}}GC{{C}}model{{C}}GCmodel{{C}}Train.fs{1}{1}:{232096464}{1}{1}:{2}", arg1_9);
                throw new global::System.ArgumentException(str, "//Users/devuser/RustroverProjects/RustroverProjects/RustroverProjects/test/RustroverProjects/RustroverProjects/RustroverProjects/RustroverProjects/RustroverProjects/test/RustroverProjects/Morph/RowUtil/RowUtil/RowUtil/morph3/RowUtil/FSContracts/Row.fs");
            }
            // Every bin gets its own list up front, so the callback can add to it without a null
            // check.
            bins = new List<int>[length];
            for (i = 0; i < bins.Length; i++)
            {
                bins[i] = new List<int>();
            }
            List<int>[] bins_8 = bins;
            global::Morph.FSContracts.ColumnVector.iteri(FSharpFunc<int, FSharpFunc<int, Unit>>.FromConverter((rowIndex) =>
                FSharpFunc<int, Unit>.FromConverter((value) =>
                    {
                        token.ThrowIfCancellationRequested();
                        bins_8[value].Add(rowIndex);
                        return null;
                    })), column.Vector);
            return global::Microsoft.FSharp.Collections.SeqModule.Filter<List<int>>(FSharpFunc<List<int>, bool>.FromConverter((bin) => bin.Count > 0), bins_8);
        }
        
        /// <summary>
        /// Buckets all rows by hash: each row index is appended to the list under its rowHash, so
        /// indices inside a list ascend. Null columns throw ArgumentNullException and an empty
        /// array throws ArgumentException.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
        public static global::System.Collections.Generic.Dictionary<int, List<int>> getHashGroups(CancellationToken token, CompressedColumn[] columns)
        {
            if (columns == null)
            {
                throw new global::System.ArgumentNullException("//Users/devuser/RustroverProjects/RustroverProjects/RustroverProjects/test/RustroverProjects/RustroverProjects/RustroverProjects/RustroverProjects/RustroverProjects/test/RustroverProjects/Morph/RowUtil/RowUtil/RowUtil/morph3/RowUtil/FSContracts/Row.fs");
            }
            else
            {
                if (columns.Length == 0)
                {
                    throw new global::System.ArgumentException(LanguagePrimitives.ErrorStrings.InputArrayEmptyString, "//Users/devuser/RustroverProjects/RustroverProjects/RustroverProjects/test/RustroverProjects/RustroverProjects/RustroverProjects/RustroverProjects/RustroverProjects/test/RustroverProjects/Morph/RowUtil/RowUtil/RowUtil/morph3/RowUtil/FSContracts/Row.fs");
                }
                else
                {
                    int i;
                    CompressedColumn column = columns[0];
                    var copyOfStruct = column;
                    int num = copyOfStruct.Vocabulary.Length;
                    // Finds the column with the longest Vocabulary; on a tie the earliest column
                    // wins.
                    for (i = 1; i < columns.Length; i++)
                    {
                        CompressedColumn column_26 = columns[i];
                        int l2 = column_26.Vocabulary.Length;
                        if (l2 > num)
                        {
                            num = l2;
                            column = column_26;
                        }
                    }
                    var copyOfStruct_32 = column;
                    // The capacity comes from the longest Vocabulary, so it is only a starting size; the
                    // dictionary still grows when there are more distinct hashes.
                    Dictionary<int, List<int>> dictionary = new Dictionary<int, List<int>>(copyOfStruct_32.Vocabulary.Length);
                    // The row count is read from the first column, so every column needs at least
                    // that many entries.
                    int num2 = (columns[0]).Length;
                    for (i = 0; i < num2; i++)
                    {
                        token.ThrowIfCancellationRequested();
                        int rowHash = global::Morph.FSContracts.RowGrouping.rowHash(i, columns);
                        List<int> found = null;
                        if (dictionary.TryGetValue(rowHash, out found))
                        {
                            List<int> value = found;
                            value.Add(i);
                        }
                        else
                        {
                            List<int> list_2 = new List<int>();
                            list_2.Add(i);
                            dictionary[rowHash] = list_2;
                        }
                    }
                    return dictionary;
                }
            }
        }
        
        /// <summary>
        /// Turns each hash bucket into exact groups with recursiveDataSplit and concatenates them
        /// into one array. Rows that only share a hash end up in separate groups.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1, 1 })]
        public static FSharpList<int>[] groupHashes(CancellationToken token, CompressedColumn[] columns, global::System.Collections.Generic.IEnumerable<global::System.Collections.Generic.KeyValuePair<int, List<int>>> hashGroups)
        {
            return global::Microsoft.FSharp.Collections.SeqModule.ToArray<FSharpList<int>>(global::Microsoft.FSharp.Collections.SeqModule.Collect<global::System.Collections.Generic.KeyValuePair<int, List<int>>, FSharpList<FSharpList<int>>, FSharpList<int>>(FSharpFunc<global::System.Collections.Generic.KeyValuePair<int, List<int>>, FSharpList<FSharpList<int>>>.FromConverter((tupledArg) =>
                    {
                        var dataset = columns;
                        var token_4 = token;
                        return global::Morph.FSContracts.RowGrouping.recursiveDataSplit(dataset, token_4, ListModule.OfSeq(tupledArg.Value));
                    }), hashGroups));
        }
        
        
        /// <summary>
        /// Chooses the grouping route by column count. length is used only when there are no
        /// columns, where rows 0..length-1 form a single group; a negative length makes List.init
        /// throw.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1, 1 })]
        public static FSharpList<int>[] groupColumns(int length, CancellationToken token, CompressedColumn[] columns)
        {
            if (columns.Length == 0)
            {
                return new FSharpList<int>[1] { global::Microsoft.FSharp.Collections.ListModule.Initialize<int>(length, FSharpFunc<int, int>.FromConverter((index) => index))
                    };
            }
            if (columns.Length == 1)
            {
                // Bins from groupOneColumn become F# lists to match the return type of the other
                // routes.
                return global::Microsoft.FSharp.Collections.SeqModule.ToArray<FSharpList<int>>(global::Microsoft.FSharp.Collections.SeqModule.Map<List<int>, FSharpList<int>>(FSharpFunc<List<int>, FSharpList<int>>.FromConverter((bin) => global::Microsoft.FSharp.Collections.SeqModule.ToList<int>(bin))
                        , global::Morph.FSContracts.RowGrouping.groupOneColumn(token, columns[0])));
            }
            else
            {
                    // Two or more columns: bucket by hash first, then split each bucket by exact
                    // comparison.
                    Dictionary<int, List<int>> hashGroups = getHashGroups(token, columns);
                    return groupHashes(token, columns, hashGroups);
            }
        }
    }
    
}
