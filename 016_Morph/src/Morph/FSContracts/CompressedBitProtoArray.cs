using System;

namespace Morph.FSContracts
{
    public partial class CompressedBitProtoArray
    {
        /// <summary>
        /// A builder for about capacity values, each expected to be at most maxValue (the width is
        /// the fewest bits that hold maxValue, at least 1; a larger value added later widens it).
        /// The store keeps room for at least one word; the stored vector is dropped from the
        /// builder by ToColumnVector unless DisableEarlyDereference is called.
        /// </summary>
        public CompressedBitProtoArray(int capacity, int maxValue)
        {
            if (capacity < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(capacity));
            }
            this.bitWidth = CompressedBitArray.BitWidthFor(maxValue);
            this.maxInt = (1 << this.bitWidth) - 1;
            this.currentMask = (ulong)this.maxInt;
            this.maxByteOffset = 64 - this.bitWidth;
            this.currentElement = 0;
            this.byteOffset = 0;
            int requested = (uint)capacity > (uint)MaxSize ? MaxSize : capacity;
            int words = Math.Max(1, this.CountWordsFor(requested, this.bitWidth));
            this.store = new ulong[words];
            this.capacity = (int)(words * 64L / this.bitWidth);
            this.earlyDereference = true;
        }
    }
}
