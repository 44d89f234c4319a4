using System;
using System.IO;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using M = MailKit;
using MK = MimeKit;
using MF = MailKit.Search;
using MKI = MailKit.Net.Imap;
using Morph.DataServices;
using Morph.FSContracts;

namespace Morph.Engine.Email
{
	static partial class Imap
	{
		/// <summary>
		/// Represents an IMAP client that can work as fetch email messages from an IMAP server using
		/// an <see cref="F:Morph.Engine.Email.Imap.EmailFetcher.imapFolder"/>.
		/// </summary>
		/// <seealso cref="T:Morph.CSContracts.IEmailFetcher`1" />
		[Serializable]
		internal sealed partial class EmailFetcher : IEmailFetcher<M.IMessageSummary>
		{
			internal M.IMailFolder imapFolder;
			internal MKI.ImapClient client;

			/// <summary>
			/// The returned fetcher owns the connected client, and the caller must Dispose it to
			/// log out.
			/// </summary>
			internal static EmailFetcher create(EmailDataConnector dataConnector, FetchEmailOptions options
				, System.Threading.CancellationToken ct)
			{
				if (dataConnector == null) { throw new ArgumentNullException(nameof(dataConnector)); }
				ct.ThrowIfCancellationRequested();

				var imapClient = createImapClient(dataConnector, ct);
				try
				{
					// A null fetchFromFolder means the Inbox.
					var folder = options.fetchFromFolder == null ?
						imapClient.Inbox : imapClient.GetFolder(options.fetchFromFolder.Value);
					// Opening read-only means fetching bodies does not implicitly set the \Seen flag.
					// Changing flags is left to AfterFetch.
					folder.Open(M.FolderAccess.ReadOnly);
					return new EmailFetcher(imapClient, folder);
				}
				catch
				{
					imapClient.Dispose();
					throw;
				}
			}

			/// <summary>
			/// Builds and returns a search query for a list of messages in an email inbox
			/// using the specified options for allowing filtering by sender (and/or subject).
			/// </summary>
			/// <param name="options">Options that specify how to fetch messages and what criteria to filter by.</param>
			internal static MailKit.Search.SearchQuery getMessagesSearchQuery(FetchEmailOptions options)
			{
				var q = options.unseenOnly ? MF.SearchQuery.NotSeen : MF.SearchQuery.All;
				MF.SearchQuery newQ_ifMin, newQ_ifContains, newQ_ifSubject;
				// createNewIfTrue calls make only when cond holds, so the pattern's .Value is
				// never read when it is null. The age filter applies only in NewEmails mode with
				// minDaysOld above zero. A value of 0 adds no date restriction.
				newQ_ifMin = createNewIfTrue(cond: options.fetchMode == FetchEmailMode.NewEmails && options.minDaysOld > 0
						, make: _ => MF.SearchQuery.DeliveredAfter(options.minDaysOld.fromDaysOldToUtcDateTime()))(q);
				newQ_ifContains = createNewIfTrue(cond: options.fromContainsPattern != null
						, make: _ => MF.SearchQuery.FromContains(options.fromContainsPattern.Value))(newQ_ifMin);
				newQ_ifSubject = createNewIfTrue(cond: options.subjectContainsPattern != null
						, make: _ => MF.SearchQuery.SubjectContains(options.subjectContainsPattern.Value))(newQ_ifContains);
				return newQ_ifSubject;
			}

			/// <summary>
			/// A message has attachments if at least one attached item inside of it has a content disposition.
			/// </summary>
			public bool HasAttachments(M.IMessageSummary summary) =>
				summary.Attachments.Any();

			/// <summary>
			/// Fetches an email of type <see cref="T:MailKit.IMessageSummary"/> and converts it into
			/// a <see cref="T:FetchedMessage"/>.
			/// </summary>
			/// <param name="summary">Email entry to convert and fetch properties from as a <see cref="T:MailKit.IMessageSummary"/>.</param>
			/// <param name="cToken">Specifies a cancellation token to abort processing through.</param>
			public FSharpOption<FetchedMessage> FetchMessage(M.IMessageSummary summary,
				System.Threading.CancellationToken cToken)
			{
				// Only an ImapCommandException on a client that is still connected becomes None,
				// letting the caller skip this one message. Cancellation and connection failures
				// propagate.
				try
				{
					// A missing text or HTML body part yields None rather than a server call. The
					// cast assumes the fetched part is a TextPart.
					FSharpOption<MK.TextPart> getBody(M.BodyPart bodySt) =>
						bodySt != null ? FSharpOption<MK.TextPart>.Some((MK.TextPart)imapFolder.GetBodyPart(summary.UniqueId
							, bodySt, cToken)) : null;
					var textPart = getBody(summary.TextBody);
					var htmlPart = getBody(summary.HtmlBody);
					// Cc and Bcc are merged into the single cc value. It stays None when both are
					// empty.
					var allRecipients = new MK.InternetAddressList(summary.Envelope.Cc.Concat(summary.Envelope.Bcc));
					return FSharpOption<FetchedMessage>.Some(new FetchedMessage(
						from: summary.Envelope.From != null ? FSharpOption<string>.Some(summary.Envelope.From.ToString()) : null
						, to: summary.Envelope.To.Count > 0 ? FSharpOption<string>.Some(summary.Envelope.To.ToString()) :
							null
						, cc: allRecipients.Count > 0 ? FSharpOption<string>.Some(allRecipients.ToString()) : null
						, receivedOn: summary.InternalDate.HasValue ? FSharpOption<DateTime>.Some(summary.InternalDate.Value.LocalDateTime) : null
						, subject: summary.Envelope.Subject != null ? FSharpOption<string>.Some(summary.Envelope.Subject) : null
						, pureTextContent: textPart != null ? FSharpOption<string>.Some(StringUtil.Left(textPart.Value.Text, 1000)) : null
						, htmlContent: htmlPart != null ? FSharpOption<string>.Some(StringUtil.Left(htmlPart.Value.Text, 1000)) : null
						, messageId: summary.UniqueId.IsValid ? FSharpOption<string>.Some(summary.UniqueId.ToString()) : null
						, size: summary.Size.HasValue ? FSharpOption<decimal>.Some(Convert.ToDecimal(summary.Size.Value)) : null));
				}
				catch (Exception e1)
				{ if (e1 is MKI.ImapCommandException && this.client.IsConnected) { return null; } else { throw; } };
			}
			/// <summary>
			/// Fetches an email of type <see cref="T:MailKit.IMessageSummary"/> and converts it into
			/// a <see cref="T:FetchedMessage"/>,
			/// while fetching and storing any attachments associated with the email into the given
			/// <paramref name="destinationFolder"/>.
			/// Image attachments are only stored when <paramref name="fetchImages"/> is set to 'true'.
			/// </summary>
			/// <param name="summary">Email entry to convert and fetch properties from as a <see cref="T:MailKit.IMessageSummary"/>.</param>
			/// <param name="destinationFolder">The directory into which to store the associated attachments.</param>
			/// <param name="fetchImages">Specifies whether image attachments are stored as well.</param>
			public FSharpOption<Tuple<FetchedMessage, string[]>> FetchMessageAndStoreAttachments(M.IMessageSummary summary,
				string destinationFolder, bool fetchImages, System.Threading.CancellationToken cToken)
			{
				// The deduplicator starts empty for each message, so names are unique only within
				// this message. A file with the same name from an earlier message is overwritten,
				// because storeAttachment opens files with FileMode.Create.
				var deduplicate = Sanitizer.createFilenameDeduplicator(Enumerable.Empty<string>());
				var msg = FetchMessage(summary, cToken);
				if (msg == null) { return null; }
				// Runs only after the message itself was fetched, so a message whose body fetch
				// failed never has attachments stored.
				var allAttachments = FetchAttachments(this, deduplicate, summary, cToken);
				if (allAttachments == null) { return null; }
				var store = storeAttachment(summary, destinationFolder, cToken);
				return FSharpOption<Tuple<FetchedMessage, string[]>>.Some(Tuple.Create(msg.Value,
					allAttachments.Value.Where(a => fetchImages || !isImage(a.Item1, a.Item2))
						.Select(store).ToArray()));
			}

			/// <summary>
			/// Carries out any post-fetch operations on a batch of successfully fetched
			/// messages such as marking the messages read or deleting them.
			/// </summary>
			/// <param name="batchOfFetched">The successfully fetched batch of emails to post-process.</param>
			/// <param name="options">Options that specify how to fetch messages and what criteria to filter by.</param>
			public void AfterFetch(M.IMessageSummary[] batchOfFetched, FetchEmailOptions options, System.Threading.CancellationToken cToken)
			{
				if (batchOfFetched == null) { throw new ArgumentNullException(nameof(batchOfFetched)); }
				// UIDs are copied in batch order. An empty batch still reopens the folder but
				// issues no flag commands.
				var uids = new M.UniqueId[batchOfFetched.Length];
				for (int i = 0; i < uids.Length; i++) { uids[i] = batchOfFetched[i].UniqueId; }
				imapFolder.Open(M.FolderAccess.ReadWrite, cToken);
				//^- IMAP only allows the Seen flag to be stored if the folder is
				// opened for READ_WRITE access.
				try
				{
					if (uids.Length > 0)
					{
						switch (options.afterFetch)
						{
							case AfterFetchEmailOption.Nothing:
								break;
							case AfterFetchEmailOption.MarkAsRead:
								// The silent flag update asks the server not to send back the new
								// flags.
								imapFolder.AddFlags(uids, M.MessageFlags.Seen, true, cToken);
								break;
							case AfterFetchEmailOption.DeleteThem:
								imapFolder.AddFlags(uids, M.MessageFlags.Deleted, true, cToken);
								// Expunge with explicit UIDs removes only these messages, not
								// others that another client flagged as deleted.
								imapFolder.Expunge(uids, cToken);
								break;
							default:
								Helper.systemfail<Unit>("AfterFetchEmailOption: "
									+ options.afterFetch.ToString());
								break;
						}
					}
				}
				catch (Exception) { throw; }
			}

			/// <summary>
			/// quit: true sends LOGOUT before the socket is closed.
			/// </summary>
			public void Dispose() { client.Disconnect(quit: true); client.Dispose(); }
		}


		#region ========================== F#->C# Utilities ================================================

		/// <summary>
		/// If the condition is true, returns a new, successively
		/// created <see cref="T:MailKit.Search.SearchQuery"/>.
		/// Otherwise, the original query reference is returned.
		/// </summary>
		internal static Func<MF.SearchQuery, MF.SearchQuery> createNewIfTrue(bool cond,
			Func<Unit, MF.SearchQuery> make) =>
			(q) => cond ? q.And(make(null)) : q;

		/// <summary>
		/// Determines if the given filename (and MIME type)
		/// belong to an image, by matching its file extension
		/// extension against a set of common image extensions
		/// or the MIME type is specified to be any of the
		/// image/xyz types.
		/// </summary>
		internal static bool isImage(MK.MimeEntity mime, string filename) =>
			(mime.ContentType != null && string.Equals(mime.ContentType.MediaType, ISS.mime_image)) ||
			Sanitizer.commonImageExts.Contains(Path.GetExtension(filename).ToLower());

		/// <summary>
		/// Gets a closure that when called with an attachment and its filename,
		/// stores the attachment in the destination folder and returns the
		/// path of the stored file.
		/// </summary>
		internal static Func<Tuple<MK.MimeEntity, string>, string> storeAttachment(M.IMessageSummary summary,
			string destinationFolder, System.Threading.CancellationToken cToken) =>
			(attachment) => { var (mime, filename) = attachment;
				// Cancellation is checked before each file. Attachments already written remain on
				// disk.
				cToken.ThrowIfCancellationRequested();
				// Creating the folder on every call is harmless when it already exists.
				Directory.CreateDirectory(destinationFolder);
				var pubPath = Path.Combine(destinationFolder, filename);
				using (var destinationStr = File.Open(pubPath, FileMode.Create))
				{
					// An embedded message is written out whole as MIME. A plain part is decoded
					// from its transfer encoding into raw bytes.
					if (mime is MK.MessagePart p1) { p1.Message.WriteTo(destinationStr, cToken); }
					else if (mime is MK.MimePart p2) { p2.Content.DecodeTo(destinationStr, cToken); }
					else { Helper.systemfail<Unit>(ISS.cant_create_asset_str); }
				};
				return pubPath;
			};

		/// <summary>
		/// Fetches all attachments of the given message, each paired with a
		/// deduplicated filename. Returns None when an IMAP command fails
		/// while the client is still connected.
		/// </summary>
		internal static FSharpOption<Tuple<MK.MimeEntity, string>[]> FetchAttachments(EmailFetcher @this,
			FSharpFunc<string, string> deduplicate, M.IMessageSummary summary, System.Threading.CancellationToken cToken)
		{
			try
			{
				return FSharpOption<Tuple<MK.MimeEntity, string>[]>.Some(summary.Attachments
					.Select(attachment => { cToken.ThrowIfCancellationRequested();
						var mime = @this.imapFolder.GetBodyPart(summary.UniqueId, attachment, cToken);
						// ToArray forces every body-part download inside this try. A lazy Select
						// would run only after the method returned, and its ImapCommandException
						// would escape the handler below.
						return Tuple.Create(mime, createFilename(deduplicate, mime)); })
					.ToArray());
			}
			catch (Exception e1)
			{ if (e1 is MKI.ImapCommandException && @this.client.IsConnected) { return null; } else { throw; } };
		}

		/// <summary>
		/// Computes a filename to consider worthy of using for
		/// storing a local copy of an acquired email attachment.
		/// </summary>
		internal static string createFilename(FSharpFunc<string, string> deduplicate, MK.MimeEntity mime)
		{
			string filename;
			if (mime is MK.MessagePart)
			{
				// An embedded message with only a Content-Type name gets a GUID prefix. Otherwise
				// it is named by a bare GUID.
				filename = !String.IsNullOrEmpty(mime.ContentDisposition?.FileName) ? fileNameOnly(mime.ContentDisposition.FileName) :
					!String.IsNullOrEmpty(mime.ContentType?.Name) ? $"{Guid.NewGuid().ToString()} - {fileNameOnly(mime.ContentType.Name)}" :
					Guid.NewGuid().ToString();
			}
			else if (mime is MK.MimePart mimePart)
			{
				// Parts without a filename are named by a GUID, with no extension.
				filename = !String.IsNullOrEmpty(mimePart.FileName) ? fileNameOnly(mimePart.FileName) : Guid.NewGuid().ToString();
			}
			else
			{
				filename = Helper.systemfail<string>("Unsupported attachment entity");
			}
			// Deduplication runs on the final name, including generated ones.
			return deduplicate.Invoke(filename);
		}

		/// <summary>
		/// Reduces a filename taken from a MIME header to its last path component,
		/// falling back to a generated name when nothing usable remains.
		/// </summary>
		private static string fileNameOnly(string name)
		{
			var n = Path.GetFileName(name);
			// Path.GetFileName keeps only the last path component, so a header name holding
			// directories cannot place a file outside the destination folder. A name made only of
			// dots and spaces, such as "..", falls back to a generated GUID.
			return String.IsNullOrWhiteSpace(n) || n.Trim('.', ' ').Length == 0 ? Guid.NewGuid().ToString() : n;
		}

		/// <summary>
		/// Creates an IMAP client and connects it to an email inbox on an IMAP server using the given
		/// email data connector's (DC) server details and authentication details.
		/// </summary>
		/// <param name="dataConnector">The email DC that provides the email connection settings.</param>
		/// <param name="ct">The cancellation token to be used to cancel the initial connection operation.</param>
		/// <returns>An <see cref="MKI.ImapClient" /> that is successfully connected to the server.</returns>
		internal static MKI.ImapClient createImapClient(EmailDataConnector dataConnector, System.Threading.CancellationToken ct)
		{
			var imapClient = new MKI.ImapClient
			{ SslProtocols = System.Security.Authentication.SslProtocols.Tls11 | System.Security.Authentication.SslProtocols.Tls12
			, CheckCertificateRevocation = false
			, Timeout = NetworkUtil.connectionTimeout_s() * 1000
			, ServerCertificateValidationCallback = NetworkUtil.ServerCertificateValidationCallback };
			// Only the first configured server is used. Its encryption type is mapped to MailKit's
			// secure-socket options.
			imapClient.Connect(dataConnector.Settings.CoupledAddress.FirstServer.FullAddress, dataConnector.Settings
				.CoupledAddress.FirstServer.PortNo, dataConnector.Settings.CoupledAddress.FirstServer.EncryptionType
				.fromMorphEncryptionTypeToMailKitSecureSocketOptions(), ct);
			// The password option is read only on the PLAIN branch. OAuth2 uses the connector's
			// access token instead.
			imapClient.Authenticate(dataConnector.isUsingOAuth2Authentication() ?
			(M.Security.SaslMechanism)new M.Security.SaslMechanismOAuth2(dataConnector.Settings.Username, dataConnector.OAuth2AccessToken)
			: new M.Security.SaslMechanismPlain(dataConnector.Settings.Username, dataConnector.Settings.Password.Value)
				, cancellationToken: ct);
			return imapClient;
		}

		#endregion
	}
}
