// The keep/remove-matching row filter that EvaluateKeepRemoveMatching calls
// (KeepRemoveMatchingFunctions.cs), and the default filter FilterCatalog holds.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.FSharp.Core;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.FSContracts;

using Field = Morph.FSContracts.Field;

internal static partial class KeepRemoveMatchingFunctions
{
    /// <summary>
    /// Keeps (or removes) the rows of the left fields whose values in the matching columns
    /// (Names1 of the pairs on the left, Names2 on the right) occur together in a row of the right
    /// fields. The matching columns are marked involved through involvedFields. One matching
    /// column against a constant or exact-vocabulary right column takes the vocabulary path
    /// (KeepOrRemoveMatchingFields, both columns compressed first); any other case hashes the
    /// right rows and tests each left row in parallel ranges (FillMatchMask).
    /// </summary>
    internal static Field[] KeepOrRemoveMatchingRows(CancellationToken cancel, KeepRemoveMatchingMode mode,
        FSharpFunc<Field[], Field[]> involvedFields, Field[] leftFields, Field[] rightFields,
        NamePairCollection matchingColumns)
    {
        Field[] leftKeys = involvedFields.Invoke(DatasetModule.SelectFields(matchingColumns.Names1, leftFields));
        Field[] rightKeys = involvedFields.Invoke(DatasetModule.SelectFields(matchingColumns.Names2, rightFields));

        int rowCount = leftFields.Length == 0 ? 0 : leftFields[0].Length;
        int rightRowCount = rightKeys.Length == 0 ? 0 : rightKeys[0].Length;
        // With no right rows (or no matching columns) no left row can match.
        if (leftKeys.Length == 0 || rightRowCount == 0)
        {
            return KeepRemoveModeFunction.Invoke(mode).Invoke(leftFields);
        }

        Field[] compressedRight = Array.ConvertAll(rightKeys, field => FieldModule.Compress(true, cancel, field));
        if (IsSingleExactColumn(leftKeys, compressedRight))
        {
            return KeepOrRemoveMatchingFields(cancel, mode, leftFields,
                FieldModule.Compress(true, cancel, leftKeys[0]), compressedRight[0]);
        }

        int[] indexes = new int[rowCount];
        RowHashMatcherGeneric matcher = new RowHashMatcherGeneric(leftKeys, rightKeys, cancel);
        Parallel.ForEach(Partitioner.Create(0, rowCount),
            new ParallelOptions { CancellationToken = cancel },
            () => matcher,
            (range, loopState, local) => FillMatchMask(mode, indexes, range.Item1, range.Item2, loopState, local),
            local => { });
        return DatasetModule.Build(cancel, indexes, leftFields);
    }

    /// <summary>
    /// The compiled form of KeepRemoveModeFunction: the mode applied as if nothing matched.
    /// </summary>
    [Serializable]
    internal sealed class DefaultFieldFilter : FSharpFunc<KeepRemoveMatchingMode, FSharpFunc<Field[], Field[]>>
    {
        internal static readonly DefaultFieldFilter Instance = new DefaultFieldFilter();

        internal DefaultFieldFilter()
        {
        }

        public override FSharpFunc<Field[], Field[]> Invoke(KeepRemoveMatchingMode mode)
        {
            return FuncConvert.FromFunc<Field[], Field[]>(fields => ApplyKeepRemoveMode(false, mode, fields));
        }
    }
}
