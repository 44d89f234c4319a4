/*
 * Combines email credentials and the fetch and modify capabilities with the IMAP server address,
 * encryption and port.
 */
namespace Morph.CSContracts.DataConnectors
{
    public interface IImapDataConnector : IHasEmailCredentials, ICanFetchEmail, ICanModifyEmail
    {
        string ImapServerAddress { get; }

        EmailEncryption ImapEncryption { get; }

        int ImapPort { get; }
    }
}
