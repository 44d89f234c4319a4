/*
 * Declares a factory that builds the authentication for a server space from an authentication mode
 * and a claims principal.
 */
using System.Security.Claims;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.Authentications
{
    public interface IAuthenticationFactory
    {
        IAuthentication Build(IServerSpace serverSpace, AuthenticationMode authenticationMode, ClaimsPrincipal claimsPrincipal);
    }


}
