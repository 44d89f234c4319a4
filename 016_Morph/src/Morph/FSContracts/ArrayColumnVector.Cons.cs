namespace Morph.FSContracts
{
    public partial class ArrayColumnVector
    {
        public ArrayColumnVector(int[] array)
        {
            this.array = array;
        }

        public int Length => array.Length;
    }
}
