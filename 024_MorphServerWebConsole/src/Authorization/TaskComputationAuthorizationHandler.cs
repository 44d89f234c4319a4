/*
 * Grants Read and ReadAndRun on MorphTask computations of a space whenever the space's TaskAccess
 * mode is anything but NoOne. It never looks at the user, so the space's TaskAccess setting alone
 * decides, once the computation is confirmed to belong to that space.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.Authorization
{
    /// <summary>
    /// Allow access to task-related computation if space access permissions allow this
    /// </summary>
    public sealed class TaskComputationAuthorizationHandler:SpaceAuthorizationHandlerBase<ComputationAuthorizationRequirement,ComputationResource>
    {
        /// <summary>
        /// Takes no dependencies, because every input comes from the resource and the requirement.
        /// </summary>
        public TaskComputationAuthorizationHandler()
        {
            
        }

        internal override  Task HandleRequirement(AuthorizationHandlerContext context,
            ComputationAuthorizationRequirement requirement,
            ComputationResource resource)
        {
            if (resource.Computation.SpaceNameNormalized != resource.Space.NameNormalized)
            {
                return Task.CompletedTask;
            }
            // Data-catalog computations are left to the catalog computation handlers.
            if (resource.Computation.ComputationType != ComputationType.MorphTask)
            {
                return Task.CompletedTask;
            }
            // View is not accepted here, unlike in the catalog computation handlers.
            if (requirement.ComputationItemPermission != ComputationItemPermission.Read &&
                requirement.ComputationItemPermission != ComputationItemPermission.ReadAndRun)
            {
                return Task.CompletedTask;
            }

            // Every TaskAccessMode other than NoOne counts as access, whatever the caller's
            // identity.
            var canWork = resource.Space.SpaceSecurity.TaskAccess != TaskAccessMode.NoOne;
            if (canWork)
            {
                context.Succeed(requirement);
                return Task.CompletedTask;
            }

            return Task.CompletedTask;
        }
    }
}
