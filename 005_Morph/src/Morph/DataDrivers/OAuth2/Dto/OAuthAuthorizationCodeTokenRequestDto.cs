using System.Collections.Generic;
using Morph.DataDrivers.OAuth2.Helpers;

namespace Morph.DataDrivers.OAuth2.Dto
{
	public class OAuthAuthorizationCodeTokenRequestDto : OAuth2BaseRequestDto
	{
		/// <summary>
		/// Grant type is always the authorization code grant.
		/// </summary>
		public OAuthAuthorizationCodeTokenRequestDto() : base(OAuth2Constants.AuthorizationCode){ }
	
		/// <summary>
		/// Gets or sets the code that was sent to the callback endpoint.
		/// </summary>
		public string Code { get; set; }
		/// <summary>
		/// The same <a href="http://openid.net/specs/openid-connect-core-1_0.html#AuthRequest">redirect URL</a> that was used in the initial authorization code request.
		/// </summary>
		public string RedirectUri { get; set; }
		/// <summary>
		/// Gets or sets the Proof Key for Code Exchange code verifier.
		/// </summary>
		/// <value>The PKCE code verifier.</value>
		public string CodeVerifier { get; set; }

		/// <summary>
		/// Gets or sets the optional parameters.
		/// </summary>
		/// <value>The optional parameters.</value>
		public IDictionary<string, string> OptionalParameters { get; set; } = new Dictionary<string, string>();

		public override Dictionary<string, string> ToDictionary()
		{
			// These three keys are always present, even when their values are null.
			var values = new Dictionary<string, string>
			{
			    { OAuth2Constants.ClientId, ClientId },
				{ OAuth2Constants.GrantType, GrantType},
				{ OAuth2Constants.Code, Code},
			};

			// Secret, verifier and redirect URI are sent only when they have a value.
			DictionaryExtensions.SetIfNotEmpty(values, OAuth2Constants.ClientSecret, ClientSecret);
			DictionaryExtensions.SetIfNotEmpty(values, OAuth2Constants.CodeVerifier, CodeVerifier);
			DictionaryExtensions.SetIfNotEmpty(values, OAuth2Constants.RedirectUri, RedirectUri);

			// Optional parameters are merged after the standard fields.
			DictionaryExtensions.MergeFrom(values, OptionalParameters);

			return values;
		}
	}
}
