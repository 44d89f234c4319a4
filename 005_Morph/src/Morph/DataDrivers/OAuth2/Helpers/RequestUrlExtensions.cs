using System.Collections.Generic;

namespace Morph.DataDrivers.OAuth2.Helpers
{
	/// <summary>
	/// Builds sign-in and sign-out URLs from protocol parameters.
	/// </summary>
	public static class RequestUrlExtensions
	{
		/// <summary>
		/// Creates an authorize URL.
		/// </summary>
		/// <param name="request">The RequestUrl</param>
		/// <param name="clientId">The client identifier.</param>
		/// <param name="responseType">Requested response type</param>
		/// <param name="scope">The scope.</param>
		/// <param name="redirectUri">The redirect URI.</param>
		/// <param name="state">The state.</param>
		/// <param name="nonce">The nonce.</param>
		/// <param name="loginHint">The login hint.</param>
		/// <param name="acrValues">The acr values.</param>
		/// <param name="prompt">The prompt.</param>
		/// <param name="responseMode">The response mode.</param>
		///	<param name="codeChallenge">The PKCE code challenge.</param>
		///	<param name="codeChallengeMethod">The code challenge method.</param>
		/// <param name="display">The display mode.</param>
		/// <param name="maxAge">Maximum Authentication Age.</param>
		/// <param name="uiLocales">The UI locales.</param>
		/// <param name="idTokenHint">Previously issued ID Token.</param>
		/// <param name="extra">Any additional parameters</param>
		/// <returns></returns>
		public static string CreateAuthorizeUrl(
			this RequestUrl request,
			string clientId,
			string responseType,
			string scope = null,
			string redirectUri = null,
			string state = null,
			string nonce = null,
			string loginHint = null,
			string acrValues = null,
			string prompt = null,
			string responseMode = null,
			string codeChallenge = null,  
			string codeChallengeMethod = null,  
			string display = null,
			int? maxAge = null,
			string uiLocales = null,
			string idTokenHint = null,
			object extra = null)
		{
			// client_id and response_type are always included, even when null.
			var values = new Dictionary<string, string>
			{
				{ OAuth2Constants.ClientId, clientId },
				{ OAuth2Constants.ResponseType, responseType }
			};

			// Optional parameters are added only when they have a value.
			DictionaryAddExtensions.AddIfValueNotEmpty(values, OAuth2Constants.Scope, scope);
			DictionaryAddExtensions.AddIfValueNotEmpty(values, OAuth2Constants.RedirectUri, redirectUri);
			DictionaryAddExtensions.AddIfValueNotEmpty(values, OAuth2Constants.State, state);
			DictionaryAddExtensions.AddIfValueNotEmpty(values, OAuth2Constants.Nonce, nonce);
			DictionaryAddExtensions.AddIfValueNotEmpty(values, OAuth2Constants.LoginHint, loginHint);
			DictionaryAddExtensions.AddIfValueNotEmpty(values, OAuth2Constants.AcrValues, acrValues);
			DictionaryAddExtensions.AddIfValueNotEmpty(values, OAuth2Constants.Prompt, prompt);
			DictionaryAddExtensions.AddIfValueNotEmpty(values, OAuth2Constants.ResponseMode, responseMode);
			DictionaryAddExtensions.AddIfValueNotEmpty(values, OAuth2Constants.CodeChallenge, codeChallenge);
			DictionaryAddExtensions.AddIfValueNotEmpty(values, OAuth2Constants.CodeChallengeMethod, codeChallengeMethod);
			DictionaryAddExtensions.AddIfValueNotEmpty(values, OAuth2Constants.Display, display);
			// A max age of 300 is sent as "300"; null is left out.
			DictionaryAddExtensions.AddIfValueNotEmpty(values, OAuth2Constants.MaximumAge, maxAge?.ToString());
			DictionaryAddExtensions.AddIfValueNotEmpty(values, OAuth2Constants.UiLocales, uiLocales);
			DictionaryAddExtensions.AddIfValueNotEmpty(values, OAuth2Constants.IdTokenHint, idTokenHint);

			// On a name clash the explicit parameters win, so extra can add keys but never
			// override them. Extra is read by property name verbatim and only non-blank strings
			// survive: new { foo = "x", n = 5 } adds foo=x and drops n.
			return request.Create(ValuesHelper.Merge(values, ValuesHelper.ObjectToDictionary(extra)));
		}

		/// <summary>
		/// Creates an end session URL for signing out.
		/// </summary>
		/// <param name="request">The RequestUrl</param>
		/// <param name="idTokenHint">The ID token hint.</param>
		/// <param name="postLogoutRedirectUri">The post logout redirect URI.</param>
		/// <param name="state">The state.</param>
		/// <param name="extra">The extra.</param>
		/// <returns></returns>
		public static string CreateEndSessionUrl( 
			this RequestUrl request,
			string idTokenHint = null,
			string postLogoutRedirectUri = null,
			string state = null,
			object extra = null)
		{
			// Every parameter is optional; with none given and no extra, the bare end session URL
			// is returned.
			var values = new Dictionary<string, string>();
			DictionaryAddExtensions.AddIfValueNotEmpty(values, OAuth2Constants.IdTokenHint, idTokenHint);
			DictionaryAddExtensions.AddIfValueNotEmpty(values, OAuth2Constants.PostLogoutRedirectUri, postLogoutRedirectUri);
			DictionaryAddExtensions.AddIfValueNotEmpty(values, OAuth2Constants.State, state);

			return request.Create(ValuesHelper.Merge(values, ValuesHelper.ObjectToDictionary(extra)));
		}
	}
}
