namespace Morph.DataDrivers.OAuth2;

/// <summary>
/// Parameter names, grant types and token type of the OAuth 2.0 protocol (RFC 6749, RFC 7636, OpenID Connect).
/// </summary>
public static class OAuth2Constants
{
    public const string ClientId = "client_id";
    public const string ClientSecret = "client_secret";
    public const string GrantType = "grant_type";
    public const string Code = "code";
    public const string CodeVerifier = "code_verifier";
    public const string CodeChallenge = "code_challenge";
    public const string CodeChallengeMethod = "code_challenge_method";
    public const string RedirectUri = "redirect_uri";
    public const string ResponseType = "response_type";
    public const string ResponseMode = "response_mode";
    public const string Scope = "scope";
    /// <summary>Scopes are sent as one space-delimited list.</summary>
    public const string ScopeSeparator = " ";
    public const string State = "state";
    public const string Nonce = "nonce";
    public const string LoginHint = "login_hint";
    public const string AcrValues = "acr_values";
    public const string Prompt = "prompt";
    public const string Display = "display";
    public const string MaximumAge = "max_age";
    public const string UiLocales = "ui_locales";
    public const string IdTokenHint = "id_token_hint";
    public const string PostLogoutRedirectUri = "post_logout_redirect_uri";

    // grant_type values
    public const string AuthorizationCode = "authorization_code";
    public const string RefreshToken = "refresh_token";
    public const string ClientCredentials = "client_credentials";

    /// <summary>Authorization scheme of the client credentials sent to the token endpoint.</summary>
    public const string BasicAuthPrefix = "Basic";

    /// <summary>Token type and authorization scheme of an access token.</summary>
    public const string Bearer = "Bearer";
}
