using System;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Journal
{
	/// <summary>
	/// Warnings collection entry.
	/// </summary>
	public sealed class WarningsCollectionItemDto
	{
		/// <summary>
		/// Warning message.
		/// </summary>
		[JsonProperty("message")]
		public string Message { get; set; }
		/// <summary>
		/// Warning location (if any).
		/// </summary>
		[JsonProperty("location")]
		public string Location { get; set; }
		/// <summary>
		/// Time when the warning has been created.
		/// </summary>
		[JsonProperty("timestamp")]
		public DateTime Timestamp { get; set; }
	}
}
