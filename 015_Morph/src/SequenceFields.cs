/*
 * Builds a single new numeric column holding 1, 2 and so on up to a count resolved from the
 * action's parameters. NumberCellFactory fills the vocabulary in parallel, mapping index i to the
 * number i, and slot 0 is then set to Cell.Nothing. Each row r is stored as code r + 1, so for
 * count 3 the vocabulary is [Nothing, 1, 2, 3] and the codes are [1, 2, 3].
 */
using System;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.DataServices.Aux;
using Morph.Engine;
using Morph.FSContracts;

internal static class SequenceFields
{
    internal static Field[] CreateSequenceField(EvaluationContext context, SequenceAction action)
    {
        CancellationToken cancellationToken = context.CancellationToken;
        int? countValue = action.Count.GetIntValue(context.Parameters, action.FirstInput);
        int count;
        if (countValue.HasValue)
        {
            count = countValue.Value;
        }
        else
        {
            // A count that does not resolve to an integer stops the action with an exception.
            throw new Exception(StringLookup.LookupString(-1667740159));
        }

        Cell[] vocabulary = ArrayModule.Parallel.Initialize<Cell>(count + 1, new NumberCellFactory(cancellationToken));
        vocabulary[0] = Cell.Nothing;
        // The highest code used equals count, which is the last vocabulary index and the
        // compressor's bound.
        int maxIndex = vocabulary.Length - 1;
        IntCompressor compressor = new IntCompressor(count, maxIndex);
        for (int i = 0; i < count; i++)
        {
            // Cancellation is checked for every row here, as it is for every vocabulary entry in
            // NumberCellFactory.
            cancellationToken.ThrowIfCancellationRequested();
            compressor.Add(i + 1);
        }

        CompressionResult result = compressor.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
        CompressedBitArray bits = CompressedBitArray.create(result.Data, result.BitWidth, result.Count);
        CompressedColumn column = new CompressedColumn(vocabulary, bits, false, true);
        return new Field[] { action.NewField(StringLookup.LookupString(-1667740115), column, null, null, null) };
    }

    internal sealed class NumberCellFactory : FSharpFunc<int, Cell>
    {
        public CancellationToken cancellationToken;

        internal NumberCellFactory(CancellationToken cancellationToken)
        {
            this.cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Called once per vocabulary index from the parallel initializer, so each call checks
        /// cancellation on its own.
        /// </summary>
        public override Cell Invoke(int index)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return Cell.NewNumber(Convert.ToDecimal(index));
        }
    }
}
