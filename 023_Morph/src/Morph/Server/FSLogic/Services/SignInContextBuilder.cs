using System;
using System.Collections.Generic;
using System.Net;
using Microsoft.Extensions.Primitives;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.UserSignIn.SignInRequests;

namespace Morph.Server.FSLogic.Services
{
    /// <summary>
    /// The context of a sign-in: the scopes asked for, and the initiator and client read from the
    /// request the way every request's initiator context reads them (a sign-in from outside HTTP has
    /// no headers, only the client address).
    /// </summary>
    [Serializable]
    public class SignInContextBuilder : ISignInContextBuilder
    {
        internal readonly IRequestInitiatorTypeEvaluator requestInitiatorTypeEvaluator;
        internal readonly IClientDetailsEvaluator clientDetailsEvaluator;

        public SignInContextBuilder(IRequestInitiatorTypeEvaluator requestInitiatorTypeEvaluator, IClientDetailsEvaluator clientDetailsEvaluator)
        {
            this.requestInitiatorTypeEvaluator = requestInitiatorTypeEvaluator;
            this.clientDetailsEvaluator = clientDetailsEvaluator;
        }

        private SignInContext build(IDictionary<string, StringValues> headers, IPAddress clientIp, bool isLocalRequest, SignInScopes signInScope)
        {
            var initiator = this.requestInitiatorTypeEvaluator.Evaluate(headers);
            return new SignInContext
            {
                signInScope = signInScope,
                initiatorType = initiator,
                clientDetails = this.clientDetailsEvaluator.Evaluate(initiator, headers, clientIp, isLocalRequest),
            };
        }

        public SignInContext FromHttpRequestDetails(HttpRequestDetails httpRequestDetails, SignInScopes signInScope) =>
            this.build(httpRequestDetails.headers, httpRequestDetails.clientRequestIp, httpRequestDetails.isLocalRequest, signInScope);

        public SignInContext FromExternalSource(IPAddress clientIp, SignInScopes signInScope) =>
            this.build(new Dictionary<string, StringValues>(), clientIp, false, signInScope);
    }
}
