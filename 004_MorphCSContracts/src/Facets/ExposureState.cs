namespace Morph.CSContracts.Facets
{
    using Morph.DataServices.Aux;

    /// <summary>
    /// A current and a previous bit vector of the same size.
    /// </summary>
    internal sealed class ExposureState
    {
        private BitSet current;

        private BitSet previous;

        private int count;

        /// <summary>
        /// Both vectors start all false with the same size, so they can be compared bit by bit.
        /// </summary>
        public ExposureState(int size)
        {
            this.current = new BitSet(size, false);
            this.previous = new BitSet(size, false);
        }
    }
}
