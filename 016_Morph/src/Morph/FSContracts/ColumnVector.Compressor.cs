using Morph.DataServices.Aux;

namespace Morph.FSContracts
{
    public static partial class ColumnVector
    {
        /// <summary>
        /// Finishes the builder and packs its values at the width the largest written value needs,
        /// when that is narrower than the builder's.
        /// </summary>
        public static CompressedBitArray compactBuilderAndConvertToBitArray(int largest, IntCompressor builder)
        {
            var result = builder.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
            CompressedBitArray vector = CompressedBitArray.create(result.Data, result.BitWidth, result.Count);
            int bitWidth = CompressedBitArray.BitWidthFor(largest);
            if (bitWidth >= vector.BitWidth)
            {
                return vector;
            }
            return CompressedBitArray.Pack(vector.Length, bitWidth, i => vector[i]);
        }
    }
}
