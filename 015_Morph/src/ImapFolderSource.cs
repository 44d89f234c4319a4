/*
 * Opens an IMAP mailbox source through an asynchronous step chain that begins with certificate
 * validation, then hands out IMAP helpers built on one shared client. The folder provider is the
 * same stored instance on every call, while finder, store and fetcher are made new each call.
 * Store and fetcher also share folderContext. Disposing closes the shared client for every helper.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MailKit;
using MailKit.Net.Imap;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Network;
using Morph.Engine.Email;
using Morph.Engine.Email.Imap;
using Ply;

internal sealed partial class ImapFolderSource : IEmailServiceFactory<ImapFolder, UniqueId, UniqueId>
{
  /// <summary>
  /// The task completes when the continuation chain started by ValidateCertificateStep finishes,
  /// and the caller's token, validator, connector and folder definition go into that first step.
  /// </summary>
  internal static Task<ImapFolderSource> OpenAsync(CancellationToken cancellationToken, ISslCertificateValidator certificateValidator, IImapDataConnector dataConnector, EmailFolderDefinition folderDefinition)
  {
    return TplPrimitives.runAsTask<ImapFolderSource>(new ImapContinuations.ValidateCertificateStep(cancellationToken, certificateValidator, dataConnector, folderDefinition));
  }

  internal ImapFolderProvider GetImapService()
  {
    return folderProvider;
  }

  IFoldersService<ImapFolder> IEmailServiceFactory<ImapFolder, UniqueId, UniqueId>.CreateFoldersService()
  {
    return folderProvider;
  }

  IMessagesFinder<ImapFolder, UniqueId> IEmailServiceFactory<ImapFolder, UniqueId, UniqueId>.CreateMessagesFinder()
  {
    return new ImapMessagesFinder(client);
  }

  IMessagesService<ImapFolder, UniqueId> IEmailServiceFactory<ImapFolder, UniqueId, UniqueId>.CreateMessagesService()
  {
    return new ImapFolderMessageStore(client, folderContext);
  }

  IMessageFetcher<UniqueId> IEmailServiceFactory<ImapFolder, UniqueId, UniqueId>.CreateMessagesFetcher()
  {
    return new ImapMessagesFetcher(client, folderContext);
  }

  void IDisposable.Dispose()
  {
    // Passing true sends a LOGOUT before closing. CancellationToken.None keeps disposal from being
    // cancelled, and Dispose then frees the client.
    client.Disconnect(true, CancellationToken.None);
    client.Dispose();
  }
}
