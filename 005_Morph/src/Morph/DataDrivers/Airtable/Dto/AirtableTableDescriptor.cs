using Newtonsoft.Json;

namespace Morph.DataDrivers.Airtable.Dto
{
	/// <summary>
	/// One table of the base schema (the meta tables response).
	/// </summary>
	public class AirtableTableDescriptor
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("fields")]
		public AirtableFieldDescriptor[] Fields { get; set; }
	}
}
