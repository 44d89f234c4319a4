using System.Collections.Generic;
using Newtonsoft.Json;

namespace Morph.DataDrivers.GoogleApi.Gmail.Dto
{
	/// <summary>
	/// A Gmail message resource as the users.messages endpoints return it. A message from a list
	/// call carries only its ID and thread ID; a fetched one has the headers and parts in Payload
	/// (without body data when fetched in the metadata format).
	/// </summary>
	public class GmMessage
	{
		[JsonProperty("id")]
		public string ID { get; set; }

		[JsonProperty("threadId")]
		public string ThreadId { get; set; }

		[JsonProperty("labelIds")]
		public List<string> LabelIds { get; set; }

		[JsonProperty("snippet")]
		public string Snippet { get; set; }

		/// <summary>
		/// Milliseconds since the Unix epoch at which the message was received.
		/// </summary>
		[JsonProperty("internalDate")]
		public long? InternalDate { get; set; }

		[JsonProperty("sizeEstimate")]
		public long? SizeEstimate { get; set; }

		[JsonProperty("payload")]
		public GmMessagePart Payload { get; set; }

		/// <summary>
		/// The whole message in base64url form (only in the raw format).
		/// </summary>
		[JsonProperty("raw")]
		public string Raw { get; set; }
	}

	/// <summary>
	/// One MIME part of a message; the root part is the message payload.
	/// </summary>
	public class GmMessagePart
	{
		[JsonProperty("partId")]
		public string PartId { get; set; }

		[JsonProperty("mimeType")]
		public string MimeType { get; set; }

		[JsonProperty("filename")]
		public string Filename { get; set; }

		[JsonProperty("headers")]
		public List<GmMessageHeader> Headers { get; set; }

		[JsonProperty("body")]
		public GmMessagePartBody Body { get; set; }

		[JsonProperty("parts")]
		public List<GmMessagePart> Parts { get; set; }
	}

	public class GmMessageHeader
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("value")]
		public string Value { get; set; }
	}

	/// <summary>
	/// The body of a part: inline Data (base64url) or, for an attachment, its AttachmentId.
	/// </summary>
	public class GmMessagePartBody
	{
		[JsonProperty("attachmentId")]
		public string AttachmentId { get; set; }

		[JsonProperty("size")]
		public long Size { get; set; }

		[JsonProperty("data")]
		public string Data { get; set; }
	}
}
