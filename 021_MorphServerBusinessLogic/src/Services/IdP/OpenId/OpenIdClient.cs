/*
 * Talks to an OpenID Connect provider over HTTP, driven by the provider's discovery document. It
 * builds the authorization URL, exchanges an authorization code or client credentials for tokens
 * at the token endpoint, and validates the returned JWTs against the issuer and signing keys from
 * discovery. Every public call first asks the shared ConfigurationManager for the configuration,
 * so endpoints and keys come from the provider, not from local settings. Token requests are posted
 * as form-urlencoded bodies, and error responses become exceptions carrying the provider's error
 * text.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.BridaRen;
using Morph.DataDrivers.RestApi;
using Morph.DataDrivers.RestApi.Exceptions;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;

namespace Morph.Server.BusinessLogic.Services.IdP.OpenId
{

    // https://docs.microsoft.com/en-us/azure/active-directory/azuread-dev/v1-protocols-oauth-code
    // https://github.com/IdentityModel/IdentityModel.OidcClient2
    // https://openid.net/developers/specs/
    public class OpenIdClient : BaseJsonApiClient, IOpenIdClient
    {
        /// <summary>
        /// Applied once in the constructor; HttpClient rejects Timeout changes after it has sent a
        /// request, so the client passed in should not have been used yet.
        /// </summary>
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(120);

        private readonly IOpenIdCredentials _credentials;
        private readonly ConfigurationManager<OpenIdConnectConfiguration> _configurationManager;

        public OpenIdClient(HttpClient client, IOpenIdCredentials credentials, ConfigurationManager<OpenIdConnectConfiguration> configurationManager)
            : base(client)
        {
            // Endpoints passed to SendAsync are full URLs taken from the discovery document, hence
            // the absolute kind.
            UriKind = UriKind.Absolute;

            _credentials = credentials;
            _configurationManager = configurationManager;

            SetupHttpClient(client, DefaultTimeout);
        }

        public async Task<string> GetLoginUrlAsync(string state, string scopes, IPkceCodeChallenge? codeChallenge = null, CancellationToken cancellationToken = default)
        {
            // The configuration manager fetches the discovery document on first use and serves it
            // from its cache afterwards, so this call is usually cheap.
            var config = await _configurationManager.GetConfigurationAsync(cancellationToken);

            var baseUri = config.AuthorizationEndpoint;

            var queryParameters = new Dictionary<string, string?>() {
                // Scope
                // OPTIONAL, but we always need this.
                { "scope", scopes },

                // Response type
                // REQUIRED.  Value MUST be set to "code" for Authorization Code.
                { "response_type", "code" },

                // Client ID
                // REQUIRED.  The Client ID we received when creating our OpenID Connect AppRegistration
                { "client_id", _credentials.ClientId },

                // Redirect URI
                // OPTIONAL if only one redirect URI provided as part of application configuration.  Otherwise,
                // REQUIRED.
                { "redirect_uri", _credentials.GetRedirectUrl() },

                // PKCE
                {"code_challenge", codeChallenge?.Challenge },
                {"code_challenge_method", codeChallenge?.Method },

                { "state", state}
            };

            var uriBuilder = new UriBuilder(baseUri.TrimEnd('/'))
            {
                Query = UrlHelper.ToQueryString(queryParameters)
            };

            return uriBuilder.Uri.ToString();
        }

        public async Task<OpenIdUserTokens> GetUserTokensAsync(string code, IPkceCodeChallenge? codeChallenge = null, CancellationToken cancellationToken = default)
        {
            // The code is redeemed with the same redirect URI that GetLoginUrlAsync sent, and with
            // the PKCE verifier matching the challenge sent there. A null verifier is dropped by
            // SerializeModel.
            var configuration = await _configurationManager.GetConfigurationAsync(cancellationToken);
            // https://docs.microsoft.com/en-us/azure/active-directory/azuread-dev/v1-protocols-oauth-code#request-an-access-token
            var result = await SendAsync<OpenIdUserTokens, Dictionary<string, string?>>(
                HttpMethod.Post,
                configuration.TokenEndpoint,
                new Dictionary<string, string?>
                {
                    ["client_id"] = _credentials.ClientId,
                    ["grant_type"] = "authorization_code",
                    ["client_secret"] = _credentials.ClientSecret,
                    ["redirect_uri"] = _credentials.GetRedirectUrl(),
                    ["code"] = code,
                    ["code_verifier"] = codeChallenge?.Verifier
                }, cancellationToken);

            // Only the ID token is validated and parsed, always with the audience check, because
            // graphs read user claims from IdTokenJwt. A validation failure throws, and no tokens
            // are returned.
            result.IdTokenJwt = GetAndValidateToken(result.IdToken, true, configuration);

            return result;
        }

        public async Task<OpenIdClientToken> GetClientTokenAsync(bool validateAudience = true, CancellationToken cancellationToken = default)
        {
            var configuration = await _configurationManager.GetConfigurationAsync(cancellationToken);
            // Client-credentials grant: the application authenticates as itself, with no user or
            // code involved.
            var result = await SendAsync<OpenIdClientToken, Dictionary<string, string?>>(
                HttpMethod.Post,
                configuration.TokenEndpoint,
                new Dictionary<string, string?>
                {
                    ["client_id"] = _credentials.ClientId,
                    ["client_secret"] = _credentials.ClientSecret,
                    ["grant_type"] = "client_credentials",
                },
                cancellationToken);

            // validateAudience = false lets callers accept access tokens whose audience is not
            // this client id; issuer, signature and lifetime are still checked.
            result.AccessTokenJwt = GetAndValidateToken(result.AccessToken, validateAudience, configuration);

            return result;
        }

        public async Task<JwtSecurityToken> GetAndValidateUserTokenAsync(string token, CancellationToken cancellationToken = default)
        {
            var configuration = await _configurationManager.GetConfigurationAsync(cancellationToken);
            // Throws on any validation failure; otherwise returns the parsed token.
            return GetAndValidateToken(token, validateAudience: true, configuration);
        }

        public async Task QueryConfigurationAsync(CancellationToken cancellationToken = default)
        {
            // Forces a discovery fetch, so connection tests fail early when the authority is wrong
            // or unreachable.
            var _ = await _configurationManager.GetConfigurationAsync(cancellationToken);
        }

        JwtSecurityToken GetAndValidateToken(
            string idToken,
            bool validateAudience,
            OpenIdConnectConfiguration configuration)
        {
            // ValidateToken throws if the issuer differs from the discovery issuer, if the
            // signature matches none of the discovery signing keys, or if the token is expired or
            // not yet valid. When validateAudience is set, the audience must also equal the client
            // id.
            new JwtSecurityTokenHandler().ValidateToken(
                idToken,
                new TokenValidationParameters
                {
                    ValidateIssuer = true,
                    ValidIssuer = configuration.Issuer,

                    ValidateAudience = validateAudience,
                    RequireAudience = true,
                    ValidAudience = _credentials.ClientId,

                    IssuerSigningKeys = configuration.SigningKeys,
                    ValidateLifetime = true
                },
                out var validatedToken);

            // Callers read claims through JwtSecurityToken, so any other validated token type is
            // reported as a security error.
            if (validatedToken is not JwtSecurityToken token)
            {
                throw new SecurityTokenException($"Unexpected token type: {validatedToken.GetType()}.");
            }

            return token;
        }

        private static void SetupHttpClient(HttpClient httpClient, TimeSpan timeout)
        {
            httpClient.Timeout = timeout;
            // The default headers ask for JSON in UTF-8 and send no-cache and no-store, so
            // intermediaries are asked not to cache token responses.
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json") {CharSet = "utf-8"});
            httpClient.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true, NoStore = true };
            httpClient.DefaultRequestHeaders.Add("Connection", "Keep-Alive");
            httpClient.DefaultRequestHeaders.Add("Keep-Alive", "timeout=600");
        }


        protected override HttpContent SerializeModel<T>(T model)
        {
            // Dictionary payloads become an application/x-www-form-urlencoded body, the format the
            // token endpoint expects. Entries with null values are left out, so with no PKCE
            // challenge GetUserTokensAsync sends five fields instead of six. Other models go to
            // the base JSON serializer.
            if (model is IEnumerable<KeyValuePair<string, string?>> formValues)
            {
                // fyi, this is top-level url encoding mechanism used when we set form's content TYPE to urlencoded
                // this is format required by API queries like token req/rsp
                return new FormUrlEncodedContent(formValues.Where(v => v.Value != null));
            }

            return base.SerializeModel(model);
        }

        protected override async Task<Exception> BuildErrorFromResponse(HttpResponseMessage response, string message = null)
        {
            try
            {
                // Provider errors arrive as JSON with error and error_description; the description
                // is preferred, and the error code is the fallback when it is null.
                var data = await response.Content.ReadAsStringAsync();
                var error = DeserializeModel<OpenIdTokenError>(data);
                message = error.ErrorDescription ?? error.Error;
            }
            catch
            {
                // Any failure while reading or deserializing the body, such as a non-JSON error
                // page, falls back to the base error with the original message.
                return await base.BuildErrorFromResponse(response, message);
            }

            return new ApiClientException(message);
        }
    }
}
