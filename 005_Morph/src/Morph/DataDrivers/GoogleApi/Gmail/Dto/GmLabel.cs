using Newtonsoft.Json;

namespace Morph.DataDrivers.GoogleApi.Gmail.Dto
{
	/// <summary>
	/// Represents a Gmail label
	/// </summary>
	public class GmLabel
	{
		/// <summary>
		/// Parameterless constructor lets the JSON deserializer create instances and fill ID and
		/// Name.
		/// </summary>
		public GmLabel() { }

		/// <summary>
		/// Name in the GMail header LabelID
		/// </summary>
		[JsonProperty("id")]
		public string ID { get; set; }

		/// <summary>
		/// Human-readible name, <see cref="Inbox"/>
		/// </summary>
		[JsonProperty("name")]
		public string Name { get; set; }

		/// <summary>
		/// Predefined Inbox label
		/// </summary>
		public static GmLabel Inbox { get; } = new GmLabel() { ID = "INBOX", Name = "INBOX" };

		/// <summary>
		/// Predefined Trash label
		/// </summary>
		public static GmLabel Trash { get; } = new GmLabel() { ID = "TRASH", Name = "TRASH" };
	}
}
