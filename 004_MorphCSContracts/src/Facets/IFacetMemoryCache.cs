/*
 * Pools int arrays for facet work: get one at least minLen long, return arrays, or trim the pool.
 */
namespace Morph.CSContracts.Facets
{
    public interface IFacetMemoryCache
    {
        int[] GetOrAllocIntArray(int minLen, out bool rented);
        
        void Clear(int retainCnt = 0);
        void AddToPool(int[] array);
        void BatchAddToPool(List<int[]> arrays);
    }
}
