using System;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Journal
{
	/// <summary>
	/// Statuses collection entry.
	/// </summary>
	public sealed class StatusesCollectionItemDto
	{
		/// <summary>
		/// Status message.
		/// </summary>
		[JsonProperty("message")]
		public string Message { get; set; }
		/// <summary>
		/// Time when the status has been created.
		/// </summary>
		[JsonProperty("timestamp")]
		public DateTime Timestamp { get; set; }
	}
}
