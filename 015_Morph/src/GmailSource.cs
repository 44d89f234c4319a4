/*
 * Adapts a Gmail driver to the mail-source contract, with labels as folders and message data as
 * strings. The source is built asynchronously from a data connector and connection settings. The
 * folders service is one stored instance, while the finder, messages service and fetcher are
 * created on each call over the shared driver.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.GoogleApi.Gmail.Dto;
using Ply;

/// Gmail mail source with GmLabel folders, GmailMessageIdentity message identities and string message data
internal sealed partial class GmailSource : MailSourceBase<GmLabel, GmailMessageIdentity, string>
{
    /// <summary>
    /// Ply's runAsTask drives the connector continuation and exposes the finished source as a Task.
    /// </summary>
    internal static Task<GmailSource> CreateGmailSourceAsync(CancellationToken cancellationToken, GmailDataConnector connector, ConnectionSettings settings)
    {
        return TplPrimitives.runAsTask(new GmailContinuations.GmailDataConnectorContinuation(cancellationToken, connector, settings));
    }

    IFoldersService<GmLabel> MailSourceBase<GmLabel, GmailMessageIdentity, string>.CreateFoldersService()
    {
        // Returns the stored instance, so every caller shares one folders service.
        return foldersService;
    }

    IMessagesFinder<GmLabel, GmailMessageIdentity> MailSourceBase<GmLabel, GmailMessageIdentity, string>.CreateMessagesFinder()
    {
        return new GmailMessagesFinder(driver);
    }

    IMessagesService<GmLabel, string> MailSourceBase<GmLabel, GmailMessageIdentity, string>.CreateMessagesService()
    {
        return new GmailMessagesService(driver, requestContext);
    }

    IMessagesFetcher<GmailMessageIdentity> MailSourceBase<GmLabel, GmailMessageIdentity, string>.CreateMessagesFetcher()
    {
        return new GmailMessagesFetcher(driver);
    }

    void IDisposable.Dispose()
    {
        // Components created earlier share this driver, so they cannot be used after the source is
        // disposed.
        driver.Dispose();
    }
}
