using System;
using System.Threading.Tasks;
using App.Connectors;
using Microsoft.FSharp.Collections;
using Ply;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;

namespace Morph.Server.FSLogic.Authorization
{
    /// <summary>
    /// A handler of one requirement type that also needs the resource of the request. The
    /// requirements of its type are checked one after another; when the request carries no
    /// resource of the handler's type, none is checked and the shared skipped result is returned,
    /// so callers can tell "not applicable" apart from "no rules matched".
    /// </summary>
    [Serializable]
    public abstract class AuthorizationHandler<TRequirement, TResource> : IAuthorizationHandler
        where TRequirement : IAuthorizationRequirement
    {
        internal static int initState;

        internal static AuthorizationHandlerResult skippedHandlerResult;

        static AuthorizationHandler()
        {
            skippedHandlerResult = new AuthorizationHandlerResult(
                FSharpList<IAuthorizationRequirement>.Empty,
                FSharpList<Tuple<IAuthorizationRequirement, AuthorizationFailureReason>>.Empty);
            initState = 1;
        }

        public abstract Task<RequirementResult> HandleRequirementAsync(
            AuthorizationHandlerContext context,
            TRequirement requirement,
            TResource resource);

        public Task<AuthorizationHandlerResult> HandleAsync(AuthorizationHandlerContext context)
        {
            return TplPrimitives.runAsTask<AuthorizationHandlerResult>(
                new HandlerWorkflow.HandleContextResource<TRequirement, TResource> { @this = this, context = context });
        }
    }
}
