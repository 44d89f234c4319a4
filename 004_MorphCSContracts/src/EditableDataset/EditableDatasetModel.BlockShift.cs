using System;

namespace Morph.CSContracts.EditableDataset
{
    public partial class EditableDatasetModel
    {
        public static partial class Utils
        {
            /// <summary>
            /// Moves the block of count items at position by offset within cells, in place; the items the block
            /// passes over take the place it left. The offset is bounded so the block stays inside cells
            /// (getLen). Returns the shift applied.
            /// </summary>
            public static int BoundedBlockShift<T>(T[] cells, int position, int count, int offset)
            {
                var args = new GetLenVars<T>
                {
                    shift = offset,
                    start = position,
                    cells = cells,
                    width = position + count,
                    length = count
                };
                args.shift = getLen(ref args);
                if (args.shift == 0)
                {
                    return 0;
                }
                args.newLen = Math.Abs(args.shift);

                var block = cells.AsSpan(position, count).ToArray();
                var passedOver = getSource(ref args).ToArray();
                passedOver.CopyTo(getDestination(args.newLen, ref args));
                block.CopyTo(getMask(ref args));
                return args.shift;
            }
        }
    }
}
