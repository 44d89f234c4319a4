using System;
using System.Net;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.UserSignIn.SignInRequests;

namespace Morph.Server.FSLogic.Models.UserSignIn
{
    /// <summary>
    /// A browser's sign-in through an OAuth identity provider: the provider, the request token the page was given,
    /// whether to keep the session, the page to return to and the PKCE method of the provider (none: no PKCE).
    /// </summary>
    [Serializable]
    public sealed class WebAuthInitiationRequest
    {
        public WebAuthInitiationRequest(IdPId idPId, string requestToken, bool keepSignedIn, string returnUrl, FSharpOption<string> challengeMethod)
        {
            IdPId = idPId;
            RequestToken = requestToken;
            KeepSignedIn = keepSignedIn;
            ReturnUrl = returnUrl;
            ChallengeMethod = challengeMethod;
        }

        public IdPId IdPId { get; }
        public string RequestToken { get; }
        public bool KeepSignedIn { get; }
        public string ReturnUrl { get; }
        public FSharpOption<string> ChallengeMethod { get; }
    }

    /// <summary>A device's sign-in through an OAuth identity provider: the provider, the device's sign-in context and whether to keep the session.</summary>
    [Serializable]
    public sealed class DeviceAuthInitiationRequest
    {
        public DeviceAuthInitiationRequest(IdPId idPId, SignInContext context, bool keepSignedIn)
        {
            IdPId = idPId;
            Context = context;
            KeepSignedIn = keepSignedIn;
        }

        public IdPId IdPId { get; }
        public SignInContext Context { get; }
        public bool KeepSignedIn { get; }
    }

    /// <summary>A device's poll of its sign-in ticket, from the address it polls from.</summary>
    [Serializable]
    public sealed class DeviceAuthTicketRedeemRequest
    {
        public DeviceAuthTicketRedeemRequest(string ticketId, IPAddress userIP)
        {
            TicketId = ticketId;
            UserIP = userIP;
        }

        public string TicketId { get; }
        public IPAddress UserIP { get; }
    }

    /// <summary>
    /// What a device's poll of its ticket gets: Invalid (unknown, expired or polled from another address), Pending (the
    /// user has not signed in yet), Redeemed (the session) or SignInFailed (the reason).
    /// </summary>
    [Serializable]
    public abstract class DeviceAuthTicketRedemptionResult
    {
        private DeviceAuthTicketRedemptionResult()
        {
        }

        public static DeviceAuthTicketRedemptionResult Invalid { get; } = new InvalidCase();
        public static DeviceAuthTicketRedemptionResult Pending { get; } = new PendingCase();
        public static DeviceAuthTicketRedemptionResult NewRedeemed(UserSignInSucceeded item) => new Redeemed(item);
        public static DeviceAuthTicketRedemptionResult NewSignInFailed(UserSigninFailed item) => new SignInFailed(item);

        public bool IsPending => this is PendingCase;

        private sealed class InvalidCase : DeviceAuthTicketRedemptionResult { }

        private sealed class PendingCase : DeviceAuthTicketRedemptionResult { }

        public sealed class Redeemed : DeviceAuthTicketRedemptionResult
        {
            internal Redeemed(UserSignInSucceeded item) { Item = item; }
            public UserSignInSucceeded Item { get; }
        }

        public sealed class SignInFailed : DeviceAuthTicketRedemptionResult
        {
            internal SignInFailed(UserSigninFailed item) { Item = item; }
            public UserSigninFailed Item { get; }
        }
    }
}
