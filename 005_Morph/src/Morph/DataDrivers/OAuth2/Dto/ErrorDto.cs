/*
 * Holds an OAuth error code and description, filled either by JSON deserialization via the
 * attributes or from a string dictionary through SetProperties.
 */
using Morph.DataDrivers.OAuth2.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Morph.DataDrivers.OAuth2.Dto
{
	public class ErrorDto : ICanDeserializeFromDict
	{
		[JsonProperty("error")]
		public string ErrorCode { get; set; }

		[JsonProperty("error_description")]
		public string ErrorDescription { get; set; }

		public void SetProperties(Dictionary<string, string> dict)
		{
			// Missing keys give empty strings here, not null.
			this.ErrorCode = DictionaryExtensions.GetStringOrDefault(dict, "error", string.Empty);
			this.ErrorDescription = DictionaryExtensions.GetStringOrDefault(dict, "error_description", string.Empty);
		}
	}
}
