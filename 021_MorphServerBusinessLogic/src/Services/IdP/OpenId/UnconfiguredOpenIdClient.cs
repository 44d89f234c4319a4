/*
 * Implements IOpenIdClient so that every member fails with the IdPNotConfiguredException given to
 * the constructor, whichever operation is requested.
 */
using System.IdentityModel.Tokens.Jwt;
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.IdP.OpenId;

public class UnconfiguredOpenIdClient : IOpenIdClient
{
    /// <summary>
    /// All five members throw this one instance, so each throw overwrites its stack trace.
    /// </summary>
    private readonly IdPNotConfiguredException _exception;
    
    public UnconfiguredOpenIdClient(IdPNotConfiguredException exception)
    {
        _exception = exception;
    }
    
    /// <summary>
    /// The methods are not async, so the exception is raised at the call itself rather than stored
    /// in a faulted Task for a later await.
    /// </summary>
    public Task<string> GetLoginUrlAsync(string state, string scopes, IPkceCodeChallenge? codeChallenge = null,
                                         CancellationToken cancellationToken = default)
    {
        throw _exception;
    }

    public Task<OpenIdUserTokens> GetUserTokensAsync(string code, IPkceCodeChallenge? codeChallenge = null, CancellationToken cancellationToken = default)
    {
        throw _exception;
    }

    public Task<OpenIdClientToken> GetClientTokenAsync(bool validateAudience = true, CancellationToken cancellationToken = default)
    {
        throw _exception;
    }

    public Task<JwtSecurityToken> GetAndValidateUserTokenAsync(string token, CancellationToken cancellationToken = default)
    {
        throw _exception;
    }

    public Task QueryConfigurationAsync(CancellationToken cancellationToken = default)
    {
        throw _exception;
    }
}
