using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserSignIn;

namespace Morph.Server.FSLogic.Interfaces.OIDC
{
    /// <summary>
    /// What the callback of an OAuth identity provider came to: the sign-in result, the provider and the page to
    /// return to where they are told (none where the request is unknown or was a device's), and whether the sign-in
    /// was a device's (its result goes to the device, not to this browser).
    /// </summary>
    [Serializable]
    public sealed class OAuthSigninResult
    {
        public OAuthSigninResult(UserSignInResult sigInResult, FSharpOption<IdPId> idPId, FSharpOption<string> returnUrl, bool isDeviceFlow)
        {
            SigInResult = sigInResult;
            IdPId = idPId;
            ReturnUrl = returnUrl;
            IsDeviceFlow = isDeviceFlow;
        }

        public UserSignInResult SigInResult { get; }
        public FSharpOption<IdPId> IdPId { get; }
        public FSharpOption<string> ReturnUrl { get; }
        public bool IsDeviceFlow { get; }
    }

    /// <summary>An error an OAuth identity provider reported on its callback: the provider (where the request is known) and the message to show.</summary>
    [Serializable]
    public sealed class OAuthSignInErrorDetails
    {
        public OAuthSignInErrorDetails(FSharpOption<IdPId> idPId, FSharpOption<string> message)
        {
            IdPId = idPId;
            Message = message;
        }

        public FSharpOption<IdPId> IdPId { get; }
        public FSharpOption<string> Message { get; }
    }
}
