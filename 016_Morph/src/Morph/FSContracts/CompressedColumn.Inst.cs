/*
 * Checks a column's packed bit width against its vocabulary size: exact columns must match it,
 * others may be narrower.
 */
using System;
using Morph.FSContracts;

namespace Morph.FSContracts
{
    public partial class CompressedColumn
    {
        internal static bool HasValidBitWidth (Cell[] vocabulary, CompressedBitArray vector, bool isExact)
        {
            var lenVoc = vocabulary.Length-1;
            // Taking Math.Max with 1 gives vocabularies of zero to two entries a required width of
            // one bit.
            int requiredBitWidth = Math.Max(lenVoc, 1) switch {
                0 => 1, 
                var x => (int)Math.Floor(Math.Log(x)/BitUtils.Log2) + 1 };

            if (isExact)
                return vector.bitWidth == requiredBitWidth;
            else
                return vector.bitWidth <= requiredBitWidth;
        }

    }
}
