namespace Morph.FSContracts
{
    /// <summary>Create a CompressedBitArrayRecord structure from an external source.  Error-checking
    /// of inputs not performed here.</summary>
    public static class CompressedBitArrayRecordModule
    {
        public static CompressedBitArrayRecord create(ulong[] array, int bitWidth, int count)
        {
            ulong bitWidthEx = (ulong)bitWidth;
            // C# masks a ulong shift count to 6 bits, so a bitWidth of 64 shifts by 0 and yields a
            // mask of 0; bitWidth 5 gives 0x1F.
            ulong outputMask = (1UL << bitWidth) - 1UL;
            return new CompressedBitArrayRecord(array, bitWidth, count, (ulong)count, bitWidthEx, outputMask);
        }
    }
}
