using System.Numerics;

namespace Morph.DataServices
{
    /// <summary>
    /// Bit rotation for the hash mixing of MurMurHash3.
    /// </summary>
    internal static class IntHelpers
    {
        internal static ulong RotateLeft(ulong value, int offset) => BitOperations.RotateLeft(value, offset);

        internal static uint RotateLeft(uint value, int offset) => BitOperations.RotateLeft(value, offset);
    }
}
