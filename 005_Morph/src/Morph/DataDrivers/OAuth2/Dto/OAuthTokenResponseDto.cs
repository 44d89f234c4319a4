/*
 * Holds an OAuth token response, filled either by Json.NET through the converter attached to the
 * type or from a string dictionary through SetProperties, which also keeps that dictionary as
 * CustomFields.
 */
using System.Collections.Generic;
using Morph.DataDrivers.OAuth2.Helpers;
using Newtonsoft.Json;

namespace Morph.DataDrivers.OAuth2.Dto
{
	[JsonConverter(typeof(OAuthCustomFieldsConverter))]
	public class OAuthTokenResponseDto : ICanDeserializeFromDict
	{
		public Dictionary<string, string> CustomFields { get; set; } = new Dictionary<string, string>();

		/// <summary>
		/// Gets or sets the token.
		/// </summary>
		[JsonProperty("access_token")]
		public string AccessToken { get; set; }

		[JsonProperty("token_type")]
		public string TokenType { get; set; }

		[JsonProperty("expires_in")]
		public int? ExpiresIn { get; set; }

		[JsonProperty("refresh_token")]
		public string RefreshToken { get; set; }

		[JsonProperty("scope")]
		public string Scope { get; set; }

		[JsonProperty("id_token")]
		public string IdentityToken { get; set; }

		public void SetProperties(Dictionary<string, string> dict)
		{
			this.AccessToken = DictionaryExtensions.GetStringOrDefault(dict, "access_token", null);
			// TokenType falls back to an empty string, while the other string fields fall back to
			// null.
			this.TokenType = DictionaryExtensions.GetStringOrDefault(dict, "token_type", string.Empty);
			this.ExpiresIn = DictionaryExtensions.GetIntOrDefault(dict, "expires_in", default(int?));
			this.RefreshToken = DictionaryExtensions.GetStringOrDefault(dict, "refresh_token", null);
			this.Scope = DictionaryExtensions.GetStringOrDefault(dict, "scope", null);
			this.IdentityToken = DictionaryExtensions.GetStringOrDefault(dict, "id_token", null);
			// The same dictionary object is kept, standard keys included, so later changes to it
			// show up in CustomFields.
			this.CustomFields = dict;
		}

	}
}
