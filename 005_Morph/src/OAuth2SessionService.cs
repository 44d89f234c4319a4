/*
 * Runs an OAuth2 authorization-code session. CreateAuthorizeState makes a random state, a nonce
 * and optional PKCE data, and builds the authorization URL from configuration.
 * HandleAuthorizeResponseAsync checks the provider's callback against that saved state and then
 * trades the code for tokens. RefreshTokenAsync and ClientCredentialsTokenAsync post other grants
 * to the same token URL. Each token call builds its own HttpClient and disposes it when done. A
 * successful response becomes an OAuth2SessionToken whose expiry is computed from the current UTC
 * time, an OAuthException becomes an Error result, and any other error is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Logging;
using Morph.CSContracts.OAuth2;
using Morph.DataDrivers.OAuth2;
using Morph.DataDrivers.OAuth2.Dto;
using Morph.DataDrivers.OAuth2.Exceptions;
using Morph.DataDrivers.OAuth2.Helpers;
using Morph.DataDrivers.OAuth2.Model;
using Morph.DataDrivers.RestApi;
using Morph.FSContracts;

internal sealed class OAuth2SessionService
{
	/// <summary>
	/// One generator supplies the PKCE data and the state and nonce strings used in
	/// CreateAuthorizeState.
	/// </summary>
	readonly PkceGenerator _pkceGenerator;

	readonly OAuth2Configuration _configuration;
	readonly OAuth2ClientConfiguration _clientConfig;

	/// <summary>
	/// a holds the provider settings: URLs, client id and secret, and response type and mode. c
	/// holds HTTP settings, which are read only by CreateHttpClient.
	/// </summary>
	public OAuth2SessionService(OAuth2Configuration a, OAuth2ClientConfiguration c)
	{
		_configuration = a;
		_clientConfig = c;
		_pkceGenerator = new PkceGenerator();
	}

	/// <summary>
	/// state must be the AuthorizeState that CreateAuthorizeState returned for this flow, because
	/// the token request reuses its PKCE verifier and redirect URL. ignoreStateCheck skips only the
	/// two state tests; the error and code checks still run.
	/// </summary>
	public async Task<OAuth2SessionResult> HandleAuthorizeResponseAsync(
		AuthorizeCodeFlowResponse cb,
		AuthorizeState state,
		KeyValuePairCollection h, CancellationToken ct,bool ignoreStateCheck=false)
	{
		// A provider error is checked before anything else. ErrorDescription is preferred, and
		// Error is used when the description is blank.
		if (cb.IsError)
		{
			var errMsg = cb.ErrorDescription;
			if (string.IsNullOrWhiteSpace(errMsg))
				errMsg = cb.Error;

			return new OAuth2SessionResult.Error(errMsg);
		}

		if (string.IsNullOrEmpty(cb.Code))
			return new OAuth2SessionResult.Error("Callback response contains no code");
		
			if (!ignoreStateCheck&&string.IsNullOrEmpty(cb.State))
			return new OAuth2SessionResult.Error("Callback response contains no state");
		
		// The comparison is ordinal, so the state must match character for character; "abc"
		// against "ABC" gives the invalid-state error.
		if (!ignoreStateCheck&&!string.Equals(state.State, cb.State, StringComparison.Ordinal))
			return new OAuth2SessionResult.Error("Callback response contains invalid state");

		// Only the Code response type reaches the token exchange; Token throws
		// NotSupportedException.
		switch (_configuration.OAuth2ResponseType)
		{
			case OAuth2ResponseType.Code:
				return await RequestTokensAsync(cb, state, h, ct);

			case OAuth2ResponseType.Token:
				throw new NotSupportedException();

			default:
				throw new ArgumentOutOfRangeException(nameof(_configuration.OAuth2ResponseType), @"Unknown response type");
		}
	}

	/// <summary>
	/// The handler decompresses gzip and deflate bodies. A proxy is attached only when
	/// ProxyConfiguration holds a value.
	/// </summary>
	private static HttpClient CreateHttpClient(OAuth2ClientConfiguration configuration) {
		if(configuration==null) {
			throw new ArgumentNullException(nameof(configuration));
		}

		var handler=new HttpClientHandler {
			AutomaticDecompression=DecompressionMethods.GZip|DecompressionMethods.Deflate
		};

		OptionExt.MatchSomeState(configuration.ProxyConfiguration,handler,static (ch,pc) => {
			var proxy=new WebProxy(pc.ProxyHost,pc.ProxyPort) {
				UseDefaultCredentials=false,
				BypassProxyOnLocal=false
			};

			// Credentials are set only when a login is given. Without one the proxy gets no
			// credentials at all, since default credentials are switched off.
			if(!string.IsNullOrEmpty(pc.ProxyLogin)) {
				proxy.Credentials=new NetworkCredential(pc.ProxyLogin,pc.ProxyPassword);
			}

			ch.Proxy=proxy;
		});

		// Passing true makes the HttpClient dispose the handler chain with it, so the using in
		// each caller also releases the inner handler.
		var httpClient=new HttpClient(new ConfigurableHttpHandler(
			[new Http429RetryRule()],
			httpMessageHandler:handler),true);

		httpClient.Timeout=configuration.Timeout;

		// Clearing first leaves application/json with utf-8 as the only accepted media type.
		httpClient.DefaultRequestHeaders.Accept.Clear();
		httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json") {
			CharSet="utf-8"
		});
		httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json") {
			CharSet="utf-8"
		});

		return httpClient;
	}

	/// <summary>
	/// The verifier is sent only when the state holds generated PKCE data. The redirect URL comes
	/// from the same state, so it matches the one sent in the authorize request.
	/// </summary>
	async Task<OAuth2SessionResult> RequestTokensAsync(
		AuthorizeCodeFlowResponse response,
		AuthorizeState state,
		KeyValuePairCollection h, CancellationToken ct)
	{
		using var httpClient=CreateHttpClient(_clientConfig);
		using var client=new OAuth2ApiClient(httpClient);

		string maybeCodeVerifier=null;
		if(state.PKCE is PKCE.Generated g) {
			maybeCodeVerifier=g.Data.CodeVerifier;
		}

		var tokens=await client.RequestAuthorizationCodeTokenAsync(
			_configuration.TokenUrl,
			new OAuthAuthorizationCodeTokenRequestDto {
				ClientId=_configuration.ClientId,
				ClientSecret=_configuration.ClientSecret,
				Code=response.Code,
				CodeVerifier=maybeCodeVerifier,
				RedirectUri=state.RedirectTo.RedirectUrl
			},
			ct);

		if(tokens.IsSucceed) {
			var tokenResult=tokens.Data;

			// Token values are never logged, only whether each one was present.
			Loggers.Connectors.Debug("Tokens received: AccessToken: {accessToken}. RefreshToken: {refreshToken}. Scopes: {scopes}. Expires In: {expiresIn}",
				string.IsNullOrWhiteSpace(tokenResult.AccessToken) ? "N/A" : "Received at least one token",
				string.IsNullOrWhiteSpace(tokenResult.RefreshToken) ? "N/A" : "Received at least one token",
				tokenResult.Scope ?? "N/A",
				tokenResult.ExpiresIn?.ToString()??"N/A");

			var oauth2SessionToken=new OAuth2SessionToken {
				CustomFields=tokenResult.CustomFields,
				AccessToken=tokenResult.AccessToken,
				RefreshToken=tokenResult.RefreshToken,
				TokenType=tokenResult.TokenType,
				Scope=tokenResult.Scope,
				AccessTokenExpiration=tokenResult.ExpiresIn==null?null:(DateTime.UtcNow).AddSeconds(tokenResult.ExpiresIn.Value),
				AuthorizedOn=DateTime.UtcNow,
				AuthorizedBy=Environment.UserDomainName+@"\"+Environment.UserName,
			};

			return new OAuth2SessionResult.Ok(oauth2SessionToken);
		}

		// Protocol errors from the token endpoint become an Error result that carries the
		// provider's code. Any other failure is rethrown to the caller.
		if(tokens.Error is OAuthException e)
			return new OAuth2SessionResult.Error (e.Message, e.Code);

		throw tokens.Error;
	}

	/// <summary>
	/// Returns everything the caller must keep until the callback arrives. State is checked there,
	/// the nonce and the PKCE challenge go into the URL, and the verifier stays in the returned
	/// object.
	/// </summary>
	public AuthorizeState CreateAuthorizeState()
	{
		PKCE pkce;

		if(!_configuration.DontUsePkce) {
			pkce=new PKCE.Generated(_pkceGenerator.CreatePkceData());
		} else {
			pkce=new PKCE.Disabled();
		}

		var result=new AuthorizeState {
			Nonce=_pkceGenerator.CreateVerifier(),
			State=_pkceGenerator.CreateNonce(),
			PKCE=pkce
		};
		// RedirectTo is parsed from the same configured RedirectUri that BuildAuthorizeParameters
		// sends as redirect_uri.
		result.SetRedirectTo(RedirectTo.Parse(_configuration.RedirectUri));

		result.StartUrl=BuildAuthorizeUrl(
			result.State,
			result.Nonce,
			pkce,
			_configuration.Parameters);

		return result;
	}

	internal string BuildAuthorizeUrl(string state, string nonce, PKCE pkce, KeyValuePairCollection e)
	{
		var properties=BuildAuthorizeParameters(state, nonce, pkce, e);
		var requestUrl=new RequestUrl(_configuration.AuthorizationUrl);
		return requestUrl.Create(properties);
	}

	/// <summary>
	/// Dictionary.Add throws on a duplicate key, so each fixed key is added only once. The extra
	/// parameters use the indexer instead, so a key such as "scope" in e overwrites the computed
	/// value rather than throwing.
	/// </summary>
	internal Dictionary<string, string> BuildAuthorizeParameters(string state, string nonce, PKCE pkce, KeyValuePairCollection e)
	{
		string responseType=null;
		switch (_configuration.OAuth2ResponseType) {
			case OAuth2ResponseType.Code:
				responseType="code";
				break;

			case OAuth2ResponseType.Token:
				responseType="token";
				break;

			default:
				throw new ArgumentOutOfRangeException(nameof(_configuration.OAuth2ResponseType),"Invalid response type");
		}

		var properties=new Dictionary<string, string> {
			{ "response_type", responseType },
			{ "nonce", nonce },
			{ "state", state }
		};

		// The S256 method tells the provider that CodeChallenge is the SHA-256 form of the
		// verifier kept in the state.
		if(pkce is PKCE.Generated d) {
			properties.Add("code_challenge", d.Data.CodeChallenge);
			properties.Add("code_challenge_method", "S256");
		}

		if(_configuration.ClientId.IsNotBlank()) {
			properties.Add("client_id", _configuration.ClientId);
		}

		// Scopes are joined with spaces, so ["openid","email"] becomes "openid email".
		if(_configuration.Scopes!=null&&_configuration.Scopes.Count()>0) {
			properties.Add("scope", string.Join(" ",_configuration.Scopes));
		}

		properties.SetIfNotEmpty("redirect_uri",_configuration.RedirectUri);

		// Each named mode adds its response_mode and then jumps to None, so extra parameters are
		// merged for every mode, while None itself sends no response_mode.
		switch (_configuration.OAuth2ResponseMode) {
			case OAuth2ResponseMode.FormPost:
				properties.Add("response_mode","form_post");
				goto case OAuth2ResponseMode.None;

			case OAuth2ResponseMode.Fragment:
				properties.Add("response_mode","fragment");
				goto case OAuth2ResponseMode.None;

			case OAuth2ResponseMode.Query:
				properties.Add("response_mode","query");
				goto case OAuth2ResponseMode.None;

			case OAuth2ResponseMode.None:
				if(e!=null) {
					foreach(var kvp in e) {
						if(string.IsNullOrWhiteSpace(kvp.Key)) continue; //Ignoring empty key

						properties[kvp.Key]=kvp.Value;
					}
				}
				return properties;
			default:
				throw new NotSupportedException();
		}
	}

	/// <summary>
	/// maybePreviousSession must not be null. Its RefreshToken, AuthorizedBy and AuthorizedOn carry
	/// over into the new token.
	/// </summary>
	public async Task<OAuth2SessionResult> RefreshTokenAsync(string refreshToken,IDictionary<string,string> parameters,IHasOAuth2SessionAuthorizedByInfo maybePreviousSession, CancellationToken ct)
	{
		if(maybePreviousSession==null) {
			throw new ArgumentNullException(nameof(maybePreviousSession));
		}

		using var httpClient=CreateHttpClient(_clientConfig);
		using var client=new OAuth2ApiClient(httpClient);

		var tokens=await client.RefreshTokenAsync(_configuration.TokenUrl,new OAuthRefreshTokenRequestDto {
			ClientId=_configuration.ClientId,
			ClientSecret=_configuration.ClientSecret,
			RefreshToken=refreshToken
		},ct);

		if(tokens.IsSucceed) {
			var tokenResult=tokens.Data;

			Loggers.Connectors.Debug("Tokens refreshed: AccessToken: {accessToken}. RefreshToken: {refreshToken}. Scopes: {scopes}. Expires In: {expiresIn}",
				string.IsNullOrWhiteSpace(tokenResult.AccessToken) ? "N/A" : "Received at least one token",
				string.IsNullOrWhiteSpace(tokenResult.RefreshToken) ? "N/A" : "Received at least one token",
				tokenResult.Scope ?? "N/A",
				tokenResult.ExpiresIn?.ToString()??"N/A");

			// Unlike the code exchange, Scope and CustomFields are not copied here. The
			// authorization time and user come from the previous session, so the session keeps its
			// original authorizer across refreshes.
			var oauth2SessionToken=new OAuth2SessionToken {
				AccessToken=tokenResult.AccessToken,
				RefreshToken=string.IsNullOrWhiteSpace(tokenResult.RefreshToken)?
					maybePreviousSession.RefreshToken:
					tokenResult.RefreshToken, // refresh token may not be in refresh token response
				TokenType=tokenResult.TokenType,
				AccessTokenExpiration=tokenResult.ExpiresIn==null?null:(DateTime.UtcNow).AddSeconds(tokenResult.ExpiresIn.Value),
				AuthorizedBy=maybePreviousSession.AuthorizedBy,
				AuthorizedOn=maybePreviousSession.AuthorizedOn
			};

			return new OAuth2SessionResult.Ok(oauth2SessionToken);
		}

		if(tokens.Error is OAuthException e)
			return new OAuth2SessionResult.Error(e.Message, e.Code);

		throw tokens.Error;
	}

	/// <summary>
	/// Runs the client-credentials grant with the configured scopes and no user redirect or state.
	/// It uses the same RefreshTokenAsync call, with a request built by CreateClientCredentials.
	/// </summary>
	public async Task<OAuth2SessionResult> ClientCredentialsTokenAsync(CancellationToken ct)
	{
		using var httpClient=CreateHttpClient(_clientConfig);
		using var client=new OAuth2ApiClient(httpClient);

		var requestDto=OAuthRefreshTokenRequestDto.CreateClientCredentials(
			_configuration.ClientId,
			_configuration.ClientSecret,
			_configuration.Scopes);

		var tokens=await client.RefreshTokenAsync(_configuration.TokenUrl,requestDto,ct);

		if(tokens.IsSucceed) {
			var tokenResult=tokens.Data;

			// The result never carries a refresh token; a new call to this method is how the token
			// is renewed. AuthorizedOn is set to the time of this request.
			var oauth2SessionToken=new OAuth2SessionToken {
				AccessToken=tokenResult.AccessToken,
				RefreshToken=null,
				Scope=tokenResult.Scope,
				TokenType=tokenResult.TokenType,
				AccessTokenExpiration=tokenResult.ExpiresIn==null?null:(DateTime.UtcNow).AddSeconds(tokenResult.ExpiresIn.Value),
				AuthorizedOn=DateTime.UtcNow,
				AuthorizedBy=Environment.UserDomainName+@"\"+Environment.UserName,
			};

			return new OAuth2SessionResult.Ok(oauth2SessionToken);
		}

		// Errors are handled as in the other grants: an OAuthException becomes an Error result,
		// and anything else is rethrown.
		if(tokens.Error is OAuthException e)
			return new OAuth2SessionResult.Error(e.Message, e.Code);

		throw tokens.Error;
	}
}
