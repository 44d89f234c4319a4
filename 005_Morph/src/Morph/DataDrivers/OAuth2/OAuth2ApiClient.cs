/*
 * Sends OAuth2 token requests (authorization-code exchange and refresh) as form-encoded POSTs and
 * turns failed responses into OAuth errors. Both public methods reject a null request and then go
 * through one protected helper. That helper turns the request's client id and secret into a Basic
 * Authorization header and hands the form body and header to the base JSON client's send. Error
 * bodies are read as an OAuth error DTO, falling back to the base error builder.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using Morph.DataDrivers.OAuth2.Dto;
using Morph.DataDrivers.OAuth2.Helpers;
using Morph.DataDrivers.RestApi;

namespace Morph.DataDrivers.OAuth2;


public class OAuth2ApiClient : BaseJsonApiClient
{
    public OAuth2ApiClient(HttpClient httpClient)
        : base(httpClient)
    {
        base.UriKind = UriKind.Absolute;
    }

    public async Task<ApiResult<OAuthTokenResponseDto>> RequestAuthorizationCodeTokenAsync(
        string url,
        OAuthAuthorizationCodeTokenRequestDto oAuthTokenRequest,
        CancellationToken cancellationToken)
    {
        // The shared helper would accept a null request and send no body, so the null check here
        // keeps a token call from going out empty; RefreshTokenAsync makes the same check.
        if (oAuthTokenRequest == null)
        {
            throw new ArgumentNullException(nameof(oAuthTokenRequest));
        }

        ApiResult<OAuthTokenResponseDto> tokensResponse = await this._SendRequestWithBasicAuthenticationAutoHandshake<OAuthTokenResponseDto, OAuthAuthorizationCodeTokenRequestDto>(HttpMethod.Post, url, oAuthTokenRequest, cancellationToken);

        return tokensResponse;
    }

    public async Task<ApiResult<OAuthTokenResponseDto>> RefreshTokenAsync(
        string url,
        OAuthRefreshTokenRequestDto oAuthRefreshTokenRequest,
        CancellationToken cancellationToken)
    {
        if (oAuthRefreshTokenRequest == null)
        {
            throw new ArgumentNullException(nameof(oAuthRefreshTokenRequest));
        }

        ApiResult<OAuthTokenResponseDto> tokensResponse = await this._SendRequestWithBasicAuthenticationAutoHandshake<OAuthTokenResponseDto, OAuthRefreshTokenRequestDto>(HttpMethod.Post, url, oAuthRefreshTokenRequest, cancellationToken);

        return tokensResponse;
    }

    protected async Task<ApiResult<TResult>> _SendRequestWithBasicAuthenticationAutoHandshake<TResult, TRequest>(
        HttpMethod httpMethod,
        string url,
        TRequest requestDto,
        CancellationToken cancellationToken)
        where TResult : class
        where TRequest : OAuth2BaseRequestDto
    {
        Dictionary<string, string> dictionary = new Dictionary<string, string>();

        const string authorizationValue = "Authorization";

        if (requestDto != null)
        {
            // The header value is Base64 of "id:secret", or "id:" when the secret is blank. For
            // example, id "app" with no secret encodes "app:". If both are blank, no Authorization
            // header is added at all.
            if (!string.IsNullOrWhiteSpace(requestDto.ClientId))
            {
                string value = string.IsNullOrWhiteSpace(requestDto.ClientSecret)
                    ? $"{requestDto.ClientId}:"
                    : $"{requestDto.ClientId}:{requestDto.ClientSecret}";

                string bt = $"{OAuth2Constants.BasicAuthPrefix} {Convert.ToBase64String(Encoding.UTF8.GetBytes(value))}";

                dictionary.Add(authorizationValue, bt);
            }
            else if (!string.IsNullOrWhiteSpace(requestDto.ClientSecret))
            {
                throw new Exception("Client_id is missing");
            }
        }

        // The request goes out as the form fields its ToDictionary gives (a token endpoint takes
        // application/x-www-form-urlencoded), not as the JSON the base client would make of it.
        HttpContent formContent = requestDto != null ? new FormUrlEncodedContent(requestDto.ToDictionary()) : null;
        // The dictionary holds at most the Authorization header and is passed as extra request
        // headers.
        var unauthorizedResult = await base.SendAsyncApiResult<TResult, HttpContent>(httpMethod, url, formContent, cancellationToken, null, dictionary);

        // A 401 is returned as is, whether or not it offers the Basic scheme in WWW-Authenticate.
        return unauthorizedResult;
    }

    /// <summary>
    /// Parses an ampersand-separated key=value body into a dictionary, unescaping keys and values,
    /// and fills a new TResult through ICanDeserializeFromDict. Empty segments are dropped, and a
    /// repeated key keeps its last value.
    /// </summary>
    private static TResult BuildResultFromLegacyResponse<TResult>(string content)
    {
        Dictionary<string, string> codesDictionary = new Dictionary<string, string>();
        string[] array = content.Split(['&'], StringSplitOptions.RemoveEmptyEntries);

        foreach (string text in array)
        {
            string[] array2 = text.Split('=');

            // A part without exactly one "=" keeps its key with an empty value. "a=1&b" gives
            // a="1" and b="". "a=1=2" splits into three pieces, so a="".
            if (array2.Length == 2)
            {
                codesDictionary[Uri.UnescapeDataString(array2[0])] = Uri.UnescapeDataString(array2[1]);
            }
            else
            {
                codesDictionary[Uri.UnescapeDataString(array2[0])] = string.Empty;
            }
        }

        // TResult needs a public parameterless constructor, or Activator throws before the
        // interface check.
        TResult val = Activator.CreateInstance<TResult>();

        var i = val as ICanDeserializeFromDict;

        if (i != null)
        {
            i.SetProperties(codesDictionary);
            return val;
        }

        throw new Exception("Cannot deserialize model - IParsableFromParmsDict not implemented");
    }

    /// <summary>
    /// A non-blank body is read as an error DTO and returned as an OAuthException carrying its
    /// error code. An empty body goes to the base builder.
    /// </summary>
    protected override async Task<Exception> BuildErrorFromResponse(HttpResponseMessage httpResponseMessage, string message = null)
    {
        try
        {
            var content = await httpResponseMessage.Content.ReadAsStringAsync();

            if (!string.IsNullOrWhiteSpace(content))
            {
                var image = base.DeserializeModel<Dto.ErrorDto>(content);

                // The message prefers the description (any non-empty text), then a non-blank error
                // code, then a fixed generic text.
                string value = !string.IsNullOrEmpty(image.ErrorDescription) ? image.ErrorDescription : (string.IsNullOrWhiteSpace(image.ErrorCode) ? "The auth server responded with an unknown error" : image.ErrorCode);

                return new Exceptions.OAuthException(image.ErrorCode, value);
            }
            else
            {
                return await base.BuildErrorFromResponse(httpResponseMessage, message);
            }
        }
        catch (Exception)
        {
            return await base.BuildErrorFromResponse(httpResponseMessage, message);
        }
    }
}
