using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserSignIn;

namespace Morph.Server.BusinessLogic.Services.Auth
{
    /// <summary>
    /// Finds the user session of a session token (renewing it or not) and closes the session of an
    /// initiator.
    /// </summary>
    public interface IAuthService
    {
        bool TryAuthenticateAndRenew(string sessionKey, HttpRequestDetails httpRequestDetails, out UserSessionBase userSession);

        bool TryAuthenticateOnly(string sessionKey, out UserSessionBase currentAuthenticatedSession);

        void Logout(InitiatorContext initiatorContext);
    }
}
