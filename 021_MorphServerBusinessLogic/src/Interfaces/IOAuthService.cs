using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Interfaces.OIDC;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.UserSignIn.SignInRequests;

namespace Morph.Server.BusinessLogic.Interfaces
{
    /// <summary>
    /// The sign-in through an OAuth (OpenID Connect, Entra) identity provider: in the browser (the sign-in URL, then the
    /// provider's callback with a code or an error), on a device (a ticket the device polls while the user signs in
    /// in a browser), and the provider's back-channel logout.
    /// </summary>
    public interface IOAuthService
    {
        Task<Uri> GetWebSignInUrlAsync(WebAuthInitiationRequest request, CancellationToken cancellationToken);

        Task<DeviceAuthTicket> RequestDeviceAuthAsync(DeviceAuthInitiationRequest request, CancellationToken cancellationToken);

        Task<DeviceAuthTicketRedemptionResult> RedeemDeviceAuthAsync(DeviceAuthTicketRedeemRequest request, CancellationToken cancellationToken);

        Task<OAuthSigninResult> SignInAsync(SignInContext signInContext, string state, string code, CancellationToken cancellationToken);

        Task<OAuthSignInErrorDetails> OnSignInErrorAsync(string state, string errorCode, string errorSubcode, string errorDescription, CancellationToken cancellationToken);

        Task SignOutViaTokenAsync(string logoutToken, CancellationToken cancellationToken);

        Task CancelDeviceAuthAsync(string ticketId, CancellationToken cancellationToken);
    }
}
