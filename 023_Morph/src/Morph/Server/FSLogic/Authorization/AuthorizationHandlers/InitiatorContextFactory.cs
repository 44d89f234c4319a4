/*
 * Builds the InitiatorContext that commands run under. Each context pairs an initiator type and an
 * authentication kind with client details and an identity's claims and permissions. Anonymous and
 * system contexts look up a fixed user id in the identities service and throw if it has no entry.
 * Session contexts take the identity and initiator from the session and only re-evaluate client
 * details for each request. BuildFromSession evaluates those details and passes them to
 * CreateFromSession.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Reflection;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using System;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;

namespace Morph.Server.FSLogic.Authorization.AuthorizationHandlers
{
    /// <summary>
    /// Factory which creates pertinent invocation context for executing commands.
    /// </summary>
    public partial class InitiatorContextFactory : IInitiatorContextFactory
    {
        internal IServiceProvider serviceProvider = null;
        /// <summary>
        /// Must be assigned before CreateFromAnonymousRequest is called, because that method calls
        /// Evaluate on it directly.
        /// </summary>
        internal IRequestInitiatorTypeEvaluator requestInitiatorTypeBuilder = null;
        /// <summary>
        /// Must be assigned before CreateFromAnonymousRequest or BuildFromSession is called,
        /// because both call Evaluate on it.
        /// </summary>
        internal IClientDetailsEvaluator clientDetailsEvaluator = null;


        public InitiatorContext CreateFromAnonymousRequest(Models.UserSignIn.HttpRequestDetails httpRequestDetails)
        {
            // TryGet yields an F# option, and None is represented as null, which is why the result
            // is checked against null below.
            var anonIdentityOpt =
                this.evaluatedUserIdentitiesService().TryGet(UserId.FromString("usr_cc778c90c65b4d5bbc83b84901751199"));

            if (anonIdentityOpt is not null)
            {
                var anonIdentity = anonIdentityOpt.Value;
                var auth = InitiatorAuthentication.Anonymous;
                // The initiator type is derived from the headers alone, then fed into the
                // client-details evaluation together with the client IP and the local-request
                // flag.
                var initiator1 = this.requestInitiatorTypeBuilder.Evaluate(httpRequestDetails.headers);
                var clientDetails1 = this.clientDetailsEvaluator.Evaluate(
                    initiator1, httpRequestDetails.headers, httpRequestDetails.clientRequestIp, httpRequestDetails.isLocalRequest);

                // The last argument is the session id option; null means None because an anonymous
                // request has no session.
                return new InitiatorContext(initiator1, auth, clientDetails1, anonIdentity.userIdentity, anonIdentity.claimsPrincipal, anonIdentity.effectivePermissions, null);
            }

            // Reached when the fixed anonymous id has no entry in the identities service, so no
            // anonymous context can be built.
            throw new Exception("Anonymous has not been created");
        }

        public InitiatorContext CreateFromSession(ClientDetails clientDetails, UserSessionBase userSession)
        {
            // The initiator and authentication were fixed when the session was created, and the
            // session id is wrapped in Some, unlike on the anonymous and system paths.
            return new InitiatorContext(
                userSession.userProtoContext.initiator,
                userSession.userProtoContext.initiatorAuthentication,
                clientDetails, // note: this is different for each request
                userSession.UserIdentity,
                userSession.claimsPrincipal,
                userSession.EffectivePermissions,
                FSharpOption<UserSessionId>.Some(userSession.sessionId)
            );
        }

        /// <summary>
        /// Builds command invocation context from user session, and request details. Note
        /// client details may be different for each request within a session.
        /// </summary>
        public InitiatorContext BuildFromSession(Models.UserSignIn.HttpRequestDetails httpRequestDetails,  UserSessionBase userSession)
        {
            // The initiator recorded in the session, not one re-derived from these headers, drives
            // the client-details evaluation.
            var clientDetails = this.clientDetailsEvaluator.Evaluate(
                    userSession.userProtoContext.initiator,
                    httpRequestDetails.headers, 
                    httpRequestDetails.clientRequestIp, 
                    httpRequestDetails.isLocalRequest);

            return this.CreateFromSession(clientDetails, userSession);
        }

        /// <summary>
        /// Creates invocation context which can be used for system modules where http requests
        /// are not applicable.
        /// </summary>
        public InitiatorContext ForSystemModule<T>()
        {
            var systemIdentityOpt =
                this.evaluatedUserIdentitiesService().TryGet(UserId.FromString("usr_848caeaf106d4ab1b86694c85303690f"));

            if (systemIdentityOpt is not null)
            {
                var systemIdentity = systemIdentityOpt.Value;
                var auth = InitiatorAuthentication.System;
                var t = typeof(T);
                // Generic types are reduced to their open definition so the module name does not
                // depend on type arguments. For example, List<int> becomes List`1, and Name gives
                // "List`1". A non-generic T keeps its own simple name, without the namespace.
                var baseGeneric = t.IsGenericType ? t.GetGenericTypeDefinition() : t;
                var name = baseGeneric.Name;
                var initiator1 = InitiatorType.NewSystem(new SystemInitiatorDetail(InitiatorSystemSubtype.NewSystemModule(name)));

                // System contexts carry ClientDetails.None() because no HTTP request is involved,
                // and null for the session id.
                return new InitiatorContext(initiator1, auth, ClientDetails.None(), systemIdentity.userIdentity, systemIdentity.claimsPrincipal, systemIdentity.effectivePermissions, null);
            }

            throw new Exception("system user has not been created");
        }

        public InitiatorContext ForSystem(InitiatorSystemSubtype initiatorSystemSubtype)
        {
            var systemIdentityOpt =
                this.evaluatedUserIdentitiesService().TryGet(UserId.FromString("usr_848caeaf106d4ab1b86694c85303690f"));

            if (systemIdentityOpt is not null)
            {
                var systemIdentity = systemIdentityOpt.Value;
                var auth = InitiatorAuthentication.System;
                // Unlike ForSystemModule, the caller supplies the system subtype directly instead
                // of having it derived from a type.
                var initiator1 = InitiatorType.NewSystem(new SystemInitiatorDetail(initiatorSystemSubtype));

                return new InitiatorContext(initiator1, auth, ClientDetails.None(), systemIdentity.userIdentity, systemIdentity.claimsPrincipal, systemIdentity.effectivePermissions, null);
            }

            throw new Exception("system user has not been created");
        }

        public InitiatorContext SystemWithSpecialAuthentication(InitiatorType initiatorType, InitiatorAuthentication initiatorAuthentication, ClientDetails clientDetails)
        {
            var systemIdentityOpt =
                this.evaluatedUserIdentitiesService().TryGet(UserId.FromString("usr_848caeaf106d4ab1b86694c85303690f"));

            if (systemIdentityOpt is not null)
            {
                var systemIdentity = systemIdentityOpt.Value;
                // The caller's initiator type, authentication and client details replace the
                // system defaults, while the identity, claims and permissions still come from the
                // system user.
                var auth = initiatorAuthentication;
                return new InitiatorContext(initiatorType, auth, clientDetails, systemIdentity.userIdentity, systemIdentity.claimsPrincipal, systemIdentity.effectivePermissions, null);
            }

            throw new Exception("system user has not been created");
        }
    }
}
