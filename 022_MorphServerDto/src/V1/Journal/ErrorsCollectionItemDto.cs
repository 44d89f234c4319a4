using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Journal
{
	/// <summary>
	/// Errors collection entry.
	/// </summary>
	public sealed class ErrorsCollectionItemDto
	{
		/// <summary>
		/// Error message.
		/// </summary>
		[JsonProperty("message")]
		public string Message { get; set; }
		/// <summary>
		/// Error location (if any).
		/// </summary>
		[JsonProperty("location")]
		public string Location { get; set; }
	}
}
