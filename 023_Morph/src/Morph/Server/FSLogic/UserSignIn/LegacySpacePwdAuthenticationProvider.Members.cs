using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.UserSignIn.SignInRequests;

namespace Morph.Server.FSLogic.UserSignIn
{
    /// <summary>
    /// The other half of the legacy space password sign-in: what it is made of, and the check its
    /// thunk runs. The user name of the request names the space; the space must admit sign-in with
    /// its password (an enabled password entry of its access config), and the client proves that
    /// password as for the internal identity provider: the hex SHA-256 of (the space password hash,
    /// the request token, its seed), the request token being one the server gave out (spent here).
    /// The user is the shared service account of password-protected spaces, bound to that space.
    /// </summary>
    public sealed partial class LegacySpacePwdAuthenticationProvider
    {
        private const string WrongCredentials = "Wrong space name or password";

        internal IRequestOneTimeTokenService requestOneTimeTokenService;

        public LegacySpacePwdAuthenticationProvider(IUserIdentityFactory userIdentityFactory, ISpacesService spacesService, IRequestOneTimeTokenService requestOneTimeTokenService)
        {
            this.idProviderType = IdPType.LegacySpacePwd;
            this.userIdentityFactory = userIdentityFactory;
            this.spacesService = spacesService;
            this.requestOneTimeTokenService = requestOneTimeTokenService;
        }

        public override int Order => 0;

        /// <summary>No server feature licenses the space password sign-in apart.</summary>
        public override FSharpResult<Unit, string> ValidateLicense(LegacySpacePwdSignInRequest signInRequest, SignInContext signinContext, CancellationToken cancellationToken) =>
            FSharpResult<Unit, string>.NewOk(null);

        internal UserSignInHandlerResult SignIn(LegacySpacePwdSignInRequest signInRequest)
        {
            if (string.IsNullOrEmpty(signInRequest.RequestToken) || !this.requestOneTimeTokenService.CheckAndRepay(signInRequest.RequestToken, FSharpOption<string>.None))
            {
                return UserSignInHandlerResult.NewReject("The sign-in request has expired. Please try again");
            }

            var space = string.IsNullOrWhiteSpace(signInRequest.UserName) ? null : this.spacesService.TryGetSpace(signInRequest.UserName.Trim());
            var password = space == null ? null : space.Value.SpaceAccessConfig.PwdProtectedAuthentication;
            if (password == null || string.IsNullOrEmpty(signInRequest.Password)
                || !string.Equals(HexSha256(password.Value.PasswordHash + signInRequest.RequestToken + signInRequest.ClientSeed), signInRequest.Password, StringComparison.OrdinalIgnoreCase))
            {
                return UserSignInHandlerResult.NewReject(WrongCredentials);
            }

            var legacy = this.userIdentityFactory.CreateLegacyIdentity(space.Value);
            return UserSignInHandlerResult.NewApprove(new SigninApprovedData(legacy.Item2.UserId, legacy.Item1,
                InitiatorAuthentication.NewSpacePassword(space.Value.Name), SigninLogin.NewInternal(legacy.Item2.UserName), Array.Empty<UserGroupId>()));
        }

        private static string HexSha256(string text)
        {
            using var sha = SHA256.Create();
            return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)));
        }
    }

    /// <summary>The Ply thunks of the sign-in providers.</summary>
    internal static class AsyncBridge
    {
        [Serializable]
        internal sealed class SignInHandlerThunk : FSharpFunc<Unit, Ply.Ply<UserSignInHandlerResult>>
        {
            public LegacySpacePwdAuthenticationProvider @this;
            public LegacySpacePwdSignInRequest signInRequest;

            internal SignInHandlerThunk(LegacySpacePwdAuthenticationProvider @this, LegacySpacePwdSignInRequest signInRequest)
            {
                this.@this = @this;
                this.signInRequest = signInRequest;
            }

            public override Ply.Ply<UserSignInHandlerResult> Invoke(Unit unitVar) => new Ply.Ply<UserSignInHandlerResult>(this.@this.SignIn(this.signInRequest));
        }
    }
}
