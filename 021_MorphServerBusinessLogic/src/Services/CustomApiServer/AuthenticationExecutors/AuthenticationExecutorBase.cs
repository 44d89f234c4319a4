/*
 * Shared helpers for the authentication executors. BuildInitiatorContext turns a request and an
 * authentication kind into an initiator context for an API call. Fail and Succeed wrap the outcome
 * in an already completed Task of FSharpResult, so executors can do synchronous work and still
 * meet an asynchronous signature.
 */
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiServerAuthentication;
using System;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.AuthenticationExecutors
{
    /// <summary>Base for all authentication executors</summary>
    public class AuthenticationExecutorBase
    {
        /// <summary>
        /// Creates the initiator contexts that successful authentications return.
        /// </summary>
        private readonly IInitiatorContextFactory _initiatorContextFactory;

        public AuthenticationExecutorBase(IInitiatorContextFactory initiatorContextFactory)
        {
            _initiatorContextFactory = initiatorContextFactory;
        }

        protected InitiatorContext BuildInitiatorContext(
            IAdaptedHttpRequest adaptedHttpRequest,
            InitiatorAuthentication initiatorAuthentication)
        {
            // Stores the request's User-Agent text as the API-call detail.
            var initiatorType = InitiatorType.NewAPICall(new APICallInitiatorDetail(adaptedHttpRequest.Headers.UserAgent.ToString()));

            // Client versions are unknown for API calls, so both are None and no client features
            // are set. Only the remote address and the local-request flag come from the request.
            var clientDetails = new ClientDetails(
                FSharpOption<Version>.None,
                FSharpOption<Version>.None,
                adaptedHttpRequest.RemoteIpAddress,
                adaptedHttpRequest.IsLocalRequest,
                ClientSupportedFeatures.None());

            // Produces a system-level context carrying the given special authentication rather
            // than a regular user session.
            return _initiatorContextFactory.SystemWithSpecialAuthentication(
                initiatorType,
                initiatorAuthentication,
                clientDetails);
        }

        protected Task<FSharpResult<RequestIdentity, AuthenticationError>> Fail(string reason)
        {
            // A null reason throws instead of producing an error with no message.
            if (reason == null)
            {
                throw new ArgumentNullException(nameof(reason));
            }

            return Task.FromResult(
                FSharpResult<RequestIdentity, AuthenticationError>.NewError(
                    new AuthenticationError(reason)));
        }

        /// <summary>
        /// The credential is None for identity-based logins such as Windows and is set for
        /// key-based ones.
        /// </summary>
        protected Task<FSharpResult<RequestIdentity, AuthenticationError>> Succeed(
            InitiatorContext initiatorContext,
            FSharpOption<ApiServerCredential> apiServerCredential)
        {
            // A success must carry a context, so null throws instead of building an identity
            // without one.
            if (initiatorContext == null)
            {
                throw new ArgumentNullException(nameof(initiatorContext));
            }

            return Task.FromResult(
                FSharpResult<RequestIdentity, AuthenticationError>.NewOk(
                    new RequestIdentity(initiatorContext, apiServerCredential)));
        }
    }
}
