using System.Collections.Generic;
using Newtonsoft.Json;

namespace Morph.DataDrivers.GoogleApi.Gmail.Dto
{
	/// <summary>
	/// One page of the users.messages.list endpoint: the messages (ID and thread ID only) and the token of the
	/// next page, absent on the last page.
	/// </summary>
	public class GmListMessagesMetaResult
	{
		[JsonProperty("messages")]
		public List<GmMessage> Messages { get; set; }

		[JsonProperty("nextPageToken")]
		public string NextPageToken { get; set; }

		[JsonProperty("resultSizeEstimate")]
		public long? ResultSizeEstimate { get; set; }
	}
}
