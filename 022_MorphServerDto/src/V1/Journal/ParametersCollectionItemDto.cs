using System.ComponentModel;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Journal
{
	/// <summary>
	/// Parameters collections entry.
	/// </summary>
	public sealed class ParametersCollectionItemDto
	{
		/// <summary>
		/// Parameter name.
		/// </summary>
		[JsonProperty("n")]
		public string Name { get; set; }

		/// <summary>
		/// Parameter value.
		/// </summary>
		[JsonProperty("v")]
		public string Value { get; set; }

		/// <summary>
		/// Flag indicating that the value have been truncated.
		/// </summary>
		[JsonProperty( "t" )]
		[DefaultValue( false )]
		public bool Truncated { get; set; }
	}
}
