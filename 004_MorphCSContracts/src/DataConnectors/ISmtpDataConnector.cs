/*
 * Combines email credentials and the send capability with SMTP server address, encryption and
 * port, and the sender identity.
 */
namespace Morph.CSContracts.DataConnectors
{
    public interface ISmtpDataConnector : IHasEmailCredentials, ICanSendEmail
    {
        string SmtpServerAddress { get; }

        EmailEncryption SmtpEncryption { get; }

        int SmtpPort { get; }

        bool IsAccountSender { get; }

        string SenderEmail { get; }
    }
}
