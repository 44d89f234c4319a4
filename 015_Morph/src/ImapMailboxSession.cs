/*
 * Wraps one IMAP client connection as a mailbox session. OpenAsync runs an open step with the
 * token, certificate validator, connector and options, and returns the session as a task. The
 * factory members hand out one shared folder service but build a new finder, message service or
 * fetcher on each call. All of them work over the same client connection, which disposal closes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Ply;

[Serializable]
internal sealed partial class ImapMailboxSession : MailboxSessionBase<MailKit.Net.Imap.ImapFolder, MailKit.UniqueId, MailKit.UniqueId>
{
	internal static Task<ImapMailboxSession> OpenAsync(CancellationToken ct, Morph.CSContracts.Network.ISslCertificateValidator csValidator, Morph.CSContracts.DataConnectors.EmailDataConnector csEDC, SessionOptions options) => TplPrimitives.runAsTask<ImapMailboxSession>(
		new SessionOpenOperation.OpenStep(
			ct
			, csValidator
			, csEDC
			, options
		)
	);

	internal ImapFolderService GetFolderService() => IMFolderServices;

	/// <summary>
	/// Returns the same instance as GetFolderService, so both callers share one folder service.
	/// </summary>
	IFolderService<MailKit.Net.Imap.ImapFolder> MailboxSessionBase<MailKit.Net.Imap.ImapFolder, MailKit.UniqueId, MailKit.UniqueId>.CreateFoldersService() => IMFolderServices;

	IMessagesFinder<MailKit.Net.Imap.ImapFolder, MailKit.UniqueId> MailboxSessionBase<MailKit.Net.Imap.ImapFolder, MailKit.UniqueId, MailKit.UniqueId>.CreateMessagesFinder() => new MessagesFinder(client);

	/// <summary>
	/// Unlike the finder, the message service and fetcher also receive wSettings along with the
	/// shared client.
	/// </summary>
	IMessagesService<MailKit.Net.Imap.ImapFolder, MailKit.UniqueId> MailboxSessionBase<MailKit.Net.Imap.ImapFolder, MailKit.UniqueId, MailKit.UniqueId>.CreateMessagesService() => new MessagesService(client, wSettings);

	IMessagesFetcher<MailKit.UniqueId> MailboxSessionBase<MailKit.Net.Imap.ImapFolder, MailKit.UniqueId, MailKit.UniqueId>.CreateMessagesFetcher() => new MessagesFetcher(client, wSettings);

	void IDisposable.Dispose()
	{
		// Passing true to Disconnect has MailKit log out from the server before closing the
		// connection. The client is disposed only after that, and helpers built on it share this
		// one client.
		client.Disconnect(true, default(CancellationToken)); client.Dispose();
	}
}
