/*
 * Covers the OpenID client steps: building a login URL, exchanging an authorization code for user
 * tokens, obtaining a client token, validating a user token into a JwtSecurityToken, and querying
 * provider configuration.
 */
using System.IdentityModel.Tokens.Jwt;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.IdP.OpenId;

public interface IOpenIdClient
{
    Task<string> GetLoginUrlAsync(string state, string scopes, IPkceCodeChallenge codeChallenge = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Under PKCE, the code challenge passed here has to be the one used to build the login URL, or
    /// the provider refuses the exchange.
    /// </summary>
    Task<OpenIdUserTokens> GetUserTokensAsync(string code, IPkceCodeChallenge codeChallenge = null, CancellationToken cancellationToken = default);
    Task<OpenIdClientToken> GetClientTokenAsync(bool validateAudience = true, CancellationToken cancellationToken = default);

    Task<JwtSecurityToken> GetAndValidateUserTokenAsync(string token, CancellationToken cancellationToken = default);
    
    Task QueryConfigurationAsync(CancellationToken cancellationToken = default);
}
