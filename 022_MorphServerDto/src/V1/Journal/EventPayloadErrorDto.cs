using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Journal
{
	/// <summary>
	/// Represents a serialization error stored within an event.
	/// </summary>
	public sealed class EventPayloadErrorDto
	{
		/// <summary>
		/// Error code.
		/// </summary>
		[JsonProperty("errorCode")]
		public string ErrorCode { get; set; }
		/// <summary>
		/// Error message.
		/// </summary>
		[JsonProperty("errorMessage")]
		public string ErrorMessage { get; set; }
	}
}
