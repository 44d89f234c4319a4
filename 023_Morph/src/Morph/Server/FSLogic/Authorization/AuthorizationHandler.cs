/*
 * Base class for authorization handlers tied to one requirement type. Subclasses implement
 * HandleRequirementAsync. HandleAsync passes this handler and the context to a requirement
 * workflow and returns that workflow run as a task.
 */
using System;
using System.Threading.Tasks;
using App.Connectors;
using Ply;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;

namespace Morph.Server.FSLogic.Authorization
{
    [Serializable]
    public abstract class AuthorizationHandler<TRequirement> : IAuthorizationHandler
        where TRequirement : IAuthorizationRequirement
    {
        public abstract Task<RequirementResult> HandleRequirementAsync(
            AuthorizationHandlerContext context,
            TRequirement requirement);

        public Task<AuthorizationHandlerResult> HandleAsync(AuthorizationHandlerContext context)
        {
            // The generic argument fixes which requirement type the workflow is built for, and
            // runAsTask turns it into the returned Task.
            return TplPrimitives.runAsTask<AuthorizationHandlerResult>(
                new AuthorizationRequirementWorkflow<TRequirement>(this, context));
        }
    }
}
