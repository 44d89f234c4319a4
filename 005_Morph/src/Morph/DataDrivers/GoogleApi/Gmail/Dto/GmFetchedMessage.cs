using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Morph.DataDrivers.GoogleApi.Gmail.Dto
{
	/// <summary>
	/// The fields of a fetched Gmail message that the e-mail actions read: the address headers,
	/// subject, the message's Gmail ID, the received date (from the internal date), the size
	/// estimate and the first text/plain and text/html bodies. A field the message lacks is null.
	/// </summary>
	public sealed class GmFetchedMessage
	{
		public string From { get; private set; }

		public string Recipient { get; private set; }

		public string OtherRecipients { get; private set; }

		public DateTime? Received { get; private set; }

		public string Subject { get; private set; }

		public string TextBody { get; private set; }

		public string HtmlBody { get; private set; }

		public string MessageId { get; private set; }

		public decimal? Size { get; private set; }

		public static GmFetchedMessage FromGmailMessage(GmMessage message)
		{
			if (message == null)
				throw new ArgumentNullException(nameof(message));

			var headers = message.Payload?.Headers ?? new List<GmMessageHeader>();
			string Header(string name) =>
				headers.FirstOrDefault(h => string.Equals(h?.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;

			var parts = AllParts(message.Payload).ToList();

			return new GmFetchedMessage
			{
				From = Header("From"),
				Recipient = Header("To"),
				OtherRecipients = Header("Cc"),
				Received = message.InternalDate.HasValue
					? DateTimeOffset.FromUnixTimeMilliseconds(message.InternalDate.Value).LocalDateTime
					: null,
				Subject = Header("Subject"),
				TextBody = BodyOf(parts, "text/plain"),
				HtmlBody = BodyOf(parts, "text/html"),
				// The ID the mark, delete and move commands take back from the message ID column (the
				// Gmail message ID, as IMAP gives its UID and Exchange its item ID), not the Message-ID header.
				MessageId = message.ID,
				Size = message.SizeEstimate
			};
		}

		private static IEnumerable<GmMessagePart> AllParts(GmMessagePart part)
		{
			if (part == null)
				yield break;

			yield return part;

			foreach (var child in part.Parts ?? Enumerable.Empty<GmMessagePart>())
				foreach (var p in AllParts(child))
					yield return p;
		}

		/// <summary>
		/// The first inline part of the given MIME type (attachments are skipped), decoded from
		/// base64url as UTF-8.
		/// </summary>
		private static string BodyOf(IEnumerable<GmMessagePart> parts, string mimeType)
		{
			var part = parts.FirstOrDefault(p =>
				string.Equals(p.MimeType, mimeType, StringComparison.OrdinalIgnoreCase)
				&& string.IsNullOrEmpty(p.Filename)
				&& p.Body?.Data != null);

			return part == null ? null : DecodeBase64Url(part.Body.Data);
		}

		private static string DecodeBase64Url(string data)
		{
			var s = data.Replace('-', '+').Replace('_', '/');
			switch (s.Length % 4)
			{
				case 2: s += "=="; break;
				case 3: s += "="; break;
			}
			return Encoding.UTF8.GetString(Convert.FromBase64String(s));
		}
	}
}
