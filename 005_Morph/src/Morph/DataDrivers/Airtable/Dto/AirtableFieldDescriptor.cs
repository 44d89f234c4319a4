using Newtonsoft.Json;

namespace Morph.DataDrivers.Airtable.Dto
{
	/// <summary>
	/// One field of a table in the base schema.
	/// </summary>
	public class AirtableFieldDescriptor
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		// "type" is the key of the field type in the Airtable meta API.
		[JsonProperty("type")]
		public string TypeCode { get; set; }
	}
}
