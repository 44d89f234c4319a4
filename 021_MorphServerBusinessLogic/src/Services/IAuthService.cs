using System.Security.Claims;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Model.Auth;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
    public interface IAuthService
    {
        Task<SigninResult> SignInAsync(AuthProviderType providerType, AuthenticateRequestBase data);

        void Logout(ClaimsPrincipal principal,
                    InitiatorContext initiatorContext);

        bool TryAuthenticateOnly(string sessionKey, out CurrentAuthenticatedUser currentAuthenticatedUser);

        //shoudn't be part of the interface, but in order to fasten the initial mvc action, I decided to violate rthis strict OOP rule
        bool TryAuthenticateAndRenew(string sessionKey,
                                     SessionRenewContext sessionRenewContext,
                                     out CurrentAuthenticatedUser currentAuthenticatedUser);
    }
}
