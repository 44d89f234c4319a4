/*
 * Marks a connector that sends email and exposes its maximum attachment size.
 */
namespace Morph.CSContracts.DataConnectors
{
    public interface ICanSendEmail
    {
        int MaxAttachmentSize { get; }
    }
}
