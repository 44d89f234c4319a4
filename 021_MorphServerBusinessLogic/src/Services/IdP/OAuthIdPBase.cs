/*
 * Abstract base for OAuth-style identity providers. Derived classes must supply three things: the
 * sign-in URL built from a state value and an optional PKCE challenge, the exchange of the
 * returned authorization code for user data, and a connection test. Credentials pass straight
 * through to ConfigurableIdPBase. Only sign-in error mapping has a default body.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Services.IdP.OpenId;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.IdP
{
    /// <summary>
    /// Base implementation of OpenID IdP interactions
    /// </summary>
    public abstract class OAuthIdPBase<TCredentials> : ConfigurableIdPBase<TCredentials>, IOAuthIdPIntegration<TCredentials>
        where TCredentials : class, IOAuthCredentials
    {
        public abstract Task<Uri> GetUserSignInUrlAsync(string state, IPkceCodeChallenge? codeChallenge, CancellationToken cancellationToken = default);

        public abstract Task<IdPExtUserData> GetUserDataAsync(string code, IPkceCodeChallenge? codeChallenge, CancellationToken cancellationToken = default);

        public abstract Task TestClientConnection(CancellationToken cancellationToken = default);

        protected OAuthIdPBase(TCredentials credentials)
            : base(credentials)
        {
        }

        /// <summary>
        /// errorCode and errorSubcode are ignored. Only a null description is replaced by the
        /// fallback text, so an empty description yields Some of an empty string, and "  Access
        /// denied " becomes "Access denied".
        /// </summary>
        public virtual Task<FSharpOption<string>> MapSignInErrorAsync(
            string errorCode,
            string errorSubcode,
            string errorDescription,
            System.Threading.CancellationToken cancellationToken)
        {
            // By default, use whatever error message we got from the IdP.
            // Caller may blank this out based on implementation specifics.
            return Task.FromResult(FSharpOption<string>.Some((errorDescription ?? "Authentication failed.").Trim()));
        }
    }
}
