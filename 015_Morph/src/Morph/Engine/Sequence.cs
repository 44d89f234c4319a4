/*
 * Builds a one-column dataset named "Sequence" holding the numbers 1 to Count. Count is resolved
 * from the project parameters and the first input, and it must be present. The cells are built in
 * parallel as a vocabulary of Count + 1 entries, with slot 0 cleared to Nothing. A compressed
 * vector then refers each row to a vocabulary slot produced by NextIndex. Both helper closures
 * check the cancellation token on every call, so a long build can be cancelled.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.FSContracts;
using System;
using System.Threading;

namespace Morph.Engine
{
    internal static class Sequence
    {
        internal static Field[] eval(EvaluationContext context, SequenceAction action)
        {
            var token = context.CancellationToken;
            int count_cs;
            var count = action.Count.GetIntValue(context.ProjectContext.Parameters, action.FirstInput);
            if (count.HasValue)
            {
                count_cs = count.Value;
            }
            else
            {
                // A missing Count fails the action rather than falling back to a default.
                throw new Exception("The Count was not specified.");
            }

            // cell array
            Cell[] cells = ArrayModule.Parallel.Initialize<Cell>(count_cs + 1, 
                new NumberCellFactory(token));
            // the first entry stays empty
            cells[0] = Morph.FSContracts.Cell.Nothing;
            // compressed bit vector
            CompressedBitArray vector = Morph.FSContracts.ColumnVector.init(true, cells.Length - 1, count_cs, 
                new NextIndex(token));
            // compressed column
            CompressedColumn column = new CompressedColumn(cells, vector, 
                false, true);
            // create field out of column
            Field field = action.NewField("Sequence", column);
            // The sequence is returned as a single field.
            return new Field[]
            {
                field 
            };
        }

        [Serializable]
        internal sealed class NextIndex : FSharpFunc<int, int>
        {
            public CancellationToken token;

            internal NextIndex(CancellationToken token)
            {
                this.token = token;
            }

            /// <summary>
            /// Maps a row index to index + 1, skipping the empty slot 0. With Count 3 the
            /// vocabulary is [Nothing, 1, 2, 3], and rows 0, 1, 2 refer to slots 1, 2, 3, which
            /// hold the values 1, 2, 3.
            /// </summary>
            public override int Invoke(int index)
            {
                token.ThrowIfCancellationRequested();
                return index + 1;
            }
        }

        [Serializable]
        internal sealed class NumberCellFactory : FSharpFunc<int, Cell>
        {
            public CancellationToken token;

            internal NumberCellFactory(CancellationToken token)
            {
                this.token = token;
            }

            /// <summary>
            /// Vocabulary slot i holds the number i. Slot 0 is created as well but is overwritten
            /// with Nothing afterwards.
            /// </summary>
            public override Cell Invoke(int index)
            {
                token.ThrowIfCancellationRequested();
                return Cell.NewNumber(Convert.ToDecimal(index));
            }
        }
    }
}
