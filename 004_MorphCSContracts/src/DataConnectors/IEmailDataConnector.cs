/*
 * Tells whether an email source changes a message's id when it moves.
 */
using Morph.CSContracts.Attributes;

namespace Morph.CSContracts.DataConnectors
{
    public interface IEmailDataConnector
    {
        bool MessageIdChangesAfterMove { get; }
    }
}
