using Newtonsoft.Json;

namespace Morph.DataDrivers.GoogleApi.Gmail.Dto
{
	/// <summary>
	/// The profile of the authenticated Gmail account, as the users.getProfile endpoint returns it.
	/// </summary>
	public class GmUserProfile
	{
		[JsonProperty("emailAddress")]
		public string EmailAddress { get; set; }

		[JsonProperty("messagesTotal")]
		public long? MessagesTotal { get; set; }

		[JsonProperty("threadsTotal")]
		public long? ThreadsTotal { get; set; }

		[JsonProperty("historyId")]
		public string HistoryId { get; set; }
	}
}
