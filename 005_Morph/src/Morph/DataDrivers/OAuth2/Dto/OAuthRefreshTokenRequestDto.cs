using System.Linq;
using Morph.CSContracts;
using Morph.DataDrivers.OAuth2.Helpers;

namespace Morph.DataDrivers.OAuth2.Dto
{
	public class OAuthRefreshTokenRequestDto : OAuth2BaseRequestDto
	{
		/// <summary>
		/// Lets CreateClientCredentials reuse this type with a different grant type.
		/// </summary>
		private OAuthRefreshTokenRequestDto(string grantType) : base(grantType) { }
		public OAuthRefreshTokenRequestDto() : base(OAuth2Constants.RefreshToken) { }

		/// <summary>
		/// Gets or sets the RefreshToken.
		/// </summary>
		/// <value>The refresh token.</value>
		public string RefreshToken { get; set; }

		/// <summary>
		/// Gets or sets the scopes.
		/// </summary>
		/// <value>The scopes.</value>
		public string[] Scopes { get; set; }

		/// <summary>
		/// Creates a client credential token request.
		/// </summary>
		/// <param name="clientId">The client identifier.</param>
		/// <param name="clientSecret">The client secret.</param>
		/// <param name="scopes">The scopes.</param>
		/// <returns></returns>
		public static OAuthRefreshTokenRequestDto CreateClientCredentials(string clientId, string clientSecret, StringCollection scopes)
		{
			// RefreshToken stays null here but is still written by ToDictionary.
			return new OAuthRefreshTokenRequestDto(OAuth2Constants.ClientCredentials)
			{
				ClientId = clientId,
				ClientSecret = clientSecret,
				Scopes = scopes?.ToArray()
			};
		}

		public override System.Collections.Generic.Dictionary<string, string> ToDictionary()
		{
			var values = new System.Collections.Generic.Dictionary<string, string>
			{
			    { OAuth2Constants.ClientId, ClientId },
			    { OAuth2Constants.RefreshToken, RefreshToken },
				{ OAuth2Constants.GrantType, GrantType},
			};

			// Scopes go out as one scope field joined by the separator; an empty array still sends
			// an empty scope.
			if (Scopes != null) {
				values.Add(OAuth2Constants.Scope, string.Join(OAuth2Constants.ScopeSeparator, Scopes));
			}
			DictionaryExtensions.SetIfNotEmpty(values, OAuth2Constants.ClientSecret, ClientSecret);
			return values;
		}
	}
}
