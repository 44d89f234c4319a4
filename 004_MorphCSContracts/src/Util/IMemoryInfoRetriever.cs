/*
 * Tries to read memory information, returning false when it cannot.
 */
namespace Morph.CSContracts.Util
{
    public interface IMemoryInfoRetriever
    {
        bool TryGetMemoryInfo(out MemoryInfo memoryInfo);
    }
}
