/*
 * Pairs a total count with a current count, as facets track both.
 */
namespace Morph.CSContracts.Facets
{
    public struct CountPair
    {
        public int Total;
        public int Current;
    }
}
