namespace Morph.DataServices.Aux.Utils
{
    public partial class BatchCompressedIntReader
    {
        /// <summary>
        /// Adds one to res[code] for every packed value of the whole vector. The read position of
        /// the batch reader is left as it is.
        /// </summary>
        private void CountOccurrencesImpl(int[] res)
        {
            for (long i = 0; i < _itemCount; i++)
            {
                res[ValueAt(i)]++;
            }
        }
    }
}
