/*
 * Exposes a connector's default partition name as a string.
 */
namespace Morph.CSContracts.DataConnectors
{
    public interface IHasDefaultPartition
    {
        string DefaultPartition { get; }
    }
}
