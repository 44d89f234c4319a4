using Morph.DataServices.Aux;

namespace Morph.FSContracts
{
    /// <summary>
    /// Turns the builder that ColumnVectorBuilder hands out (create, init, createForColumn) into the
    /// column vector its values make, as CompressedBitProtoArray.ToColumnVector does for its own.
    /// </summary>
    public static class IntCompressorExtensions
    {
        public static CompressedBitArray ToColumnVector(this IntCompressor builder)
        {
            var result = builder.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
            return CompressedBitArray.create(result.Data, result.BitWidth, result.Count);
        }
    }
}
