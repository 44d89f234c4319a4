/*
 * Marks a connector that fetches email and exposes its attachment size limit.
 */
namespace Morph.CSContracts.DataConnectors
{
    public interface ICanFetchEmail
    {
        int MaxAttachmentSize { get; }
    }
}
