namespace Morph.DataServices
{
    public partial class MurMurHash3
    {
        /// <summary>
        /// Folds tail bytes 8 to len - 1 (at most 7) into k2, little-endian: byte 8 is the lowest.
        /// </summary>
        internal static ulong GetTailHigh(byte[] bb, int len, int index, ulong k2)
        {
            for (int i = len - 1; i >= 8; i--)
                k2 ^= (ulong)bb[index + i] << ((i - 8) * 8);
            return k2;
        }

        /// <summary>
        /// Folds tail bytes 0 to len - 1 (fewer than 8) into k1, little-endian: byte 0 is the lowest.
        /// </summary>
        internal static ulong GetTailLow(byte[] bb, int len, int index, ulong k1)
        {
            for (int i = len - 1; i >= 0; i--)
                k1 ^= (ulong)bb[index + i] << (i * 8);
            return k1;
        }
    }
}
