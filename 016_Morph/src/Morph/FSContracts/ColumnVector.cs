using System;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// Functions over the packed index vectors of compressed columns. A vector made with exact
    /// set is packed at the width maxInt needs; otherwise at the width of the largest value it
    /// actually holds (never wider), as CompressedColumn.HasValidBitWidth checks.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class ColumnVector
    {
        private static CompressedBitArray Build(bool exact, int maxInt, int count, Func<int, int> value)
        {
            var values = new int[count];
            int largest = 0;
            for (int i = 0; i < count; i++)
            {
                int v = value(i);
                if (v < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), v, "A vector value is negative");
                }
                values[i] = v;
                if (v > largest) largest = v;
            }
            int bitWidth = CompressedBitArray.BitWidthFor(exact ? Math.Max(maxInt, largest) : largest);
            return CompressedBitArray.Pack(count, bitWidth, i => values[i]);
        }

        /// <summary>count entries, entry i being fn i.</summary>
        public static CompressedBitArray init(bool exact, int maxInt, int count, FSharpFunc<int, int> fn)
            => Build(exact, maxInt, count, fn.Invoke);

        /// <summary>Like init, and tells whether some entry is 0 (the Nothing entry).</summary>
        public static Tuple<CompressedBitArray, bool> initHasNothing(bool exact, int maxInt, int count, FSharpFunc<int, int> fn)
        {
            bool hasNothing = false;
            CompressedBitArray vector = Build(exact, maxInt, count, i =>
            {
                int v = fn.Invoke(i);
                if (v == 0) hasNothing = true;
                return v;
            });
            return Tuple.Create(vector, hasNothing);
        }

        public static CompressedBitArray fromArray(bool exact, int maxInt, int[] values)
            => Build(exact, maxInt, values.Length, i => values[i]);

        public static CompressedBitArray mapFromArray<T>(bool exact, int maxInt, FSharpFunc<T, int> fn, T[] values)
            => Build(exact, maxInt, values.Length, i => fn.Invoke(values[i]));

        public static CompressedBitArray map(bool exact, int maxInt, FSharpFunc<int, int> fn, CompressedBitArray vector)
            => Build(exact, maxInt, vector.Length, i => fn.Invoke(vector[i]));

        /// <summary>
        /// A vector of rowCount entries, all 0 but the movedCount entries from targetOffset on,
        /// which are copied from source starting at sourceOffset.
        /// </summary>
        public static CompressedBitArray blit(bool exact, int maxInt, CompressedBitArray source, int sourceOffset, int rowCount, int targetOffset, int movedCount)
            => Build(exact, maxInt, rowCount, i =>
                i >= targetOffset && i < targetOffset + movedCount ? source[sourceOffset + (i - targetOffset)] : 0);

        public static void iter(FSharpFunc<int, Unit> action, CompressedBitArray vector)
        {
            int length = vector.Length;
            for (int i = 0; i < length; i++)
            {
                action.Invoke(vector[i]);
            }
        }

        /// <summary>Calls action with the row index and the entry of each row.</summary>
        public static void iteri(FSharpFunc<int, FSharpFunc<int, Unit>> action, CompressedBitArray vector)
        {
            int length = vector.Length;
            for (int i = 0; i < length; i++)
            {
                FSharpFunc<int, int>.InvokeFast(action, i, vector[i]);
            }
        }

        /// <summary>True as soon as predicate holds for an entry; the rest are not read.</summary>
        public static bool exists(FSharpFunc<int, bool> predicate, CompressedBitArray vector)
        {
            int length = vector.Length;
            for (int i = 0; i < length; i++)
            {
                if (predicate.Invoke(vector[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>One element per row: fn applied to the row index and the row's entry.</summary>
        public static T[] toArrayI<T>(FSharpFunc<int, FSharpFunc<int, T>> fn, CompressedBitArray vector)
        {
            var result = new T[vector.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = FSharpFunc<int, int>.InvokeFast(fn, i, vector[i]);
            }
            return result;
        }
    }
}
