namespace Morph.DataServices.Aux
{
    /// <summary>
    /// A bit-packed vector as plain data: the packed words, the width of one value and the number
    /// of values, passed by value into the counting loops.
    /// </summary>
    public readonly struct BitVectorData
    {
        public readonly ulong[] Data;
        public readonly byte BitWidth;
        public readonly int ItemCount;

        public BitVectorData(ulong[] data, byte bitWidth, int itemCount)
        {
            Data = data;
            BitWidth = bitWidth;
            ItemCount = itemCount;
        }
    }
}
