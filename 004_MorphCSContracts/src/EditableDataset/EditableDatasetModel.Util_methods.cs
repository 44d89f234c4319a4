/*
 * Generic helpers that read one GetLenVars bundle by ref and turn it into a clamped shift and into
 * the source, destination and mask spans over its cells array.
 */
using System;
using System.Runtime.CompilerServices;

namespace Morph.CSContracts.EditableDataset
{
    public partial class EditableDatasetModel
    {
        public static partial class Utils
        {
            /// <summary>
            /// A negative shift is limited so that start + shift stays at or above 0: start 3 with
            /// shift -5 gives -3. A positive shift is limited to cells.Length - width: length 10,
            /// width 8 and shift 5 give 2.
            /// </summary>
            internal static int getLen<T>(ref EditableDatasetModel.Utils.GetLenVars<T> args)
            {
                if (args.shift < 0)
                {
                    return Math.Max(args.shift, -args.start);
                }
                else
                {
                    return Math.Min(args.cells.Length - args.width, args.shift);
                }
            }
            /// <summary>
            /// The source span holds newLen cells and begins at start + shift for a negative shift,
            /// or at width otherwise.
            /// </summary>
            internal static System.Span<T> getSource<T>(ref EditableDatasetModel.Utils.GetLenVars<T> args)
            {
                if (args.shift < 0)
                {
                    return args.cells.AsSpan(args.start + args.shift, args.newLen);
                }
                else
                {
                    return args.cells.AsSpan(args.width, args.newLen);
                }
            }
            /// <summary>
            /// For a positive shift the destination begins at start; otherwise it ends at width.
            /// </summary>
            internal static System.Span<T> getDestination<T>(int length, ref EditableDatasetModel.Utils.GetLenVars<T> args)
            {
                if (args.shift > 0)
                {
                    return args.cells.AsSpan(args.start, length);
                }
                else
                {
                    return args.cells.AsSpan(args.width - length, length);
                }
            }

            internal static System.Span<T> getMask<T>(ref EditableDatasetModel.Utils.GetLenVars<T> args)
            {
                return args.cells.AsSpan(args.start + args.shift, args.length);
            }
        }
    }
}
