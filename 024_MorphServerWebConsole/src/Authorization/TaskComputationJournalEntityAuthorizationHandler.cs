/*
 * Lets a user view the journal entry of a finished computation started by a regular task, if the
 * user passes the task log view requirement on the entry's space. The decision is delegated to the
 * authorization service carried by the resource, so whichever handlers that service runs for the
 * requirement decide the outcome.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using IAuthorizationService = Microsoft.AspNetCore.Authorization.IAuthorizationService;

namespace Morph.Server.WebConsole.Authorization
{
    public sealed class TaskComputationJournalEntityAuthorizationHandler : AuthorizationHandler<JournalEntityViewAuthorizationRequirement, JournalEntityResource>
    {
        private readonly ISpacesManager _spacesManager;

        public TaskComputationJournalEntityAuthorizationHandler(
            ISpacesManager spacesManager)
        {
            _spacesManager = spacesManager;
        }

        protected override async Task HandleRequirementAsync(AuthorizationHandlerContext context, JournalEntityViewAuthorizationRequirement requirement,
            JournalEntityResource resource)
        {
            if (resource.JournalEventFullRecord.EventMetadata.EventName != "computation.finished")
            {
                return;
            }

            // Only the RegularTask source is handled here; catalog and API endpoint entries are
            // left to their own handlers.
            if (resource.JournalEventFullRecord.SerializedEventSource.SourceType != "RegularTask")
            {
                return;
            }

            // An entry with no space name, or naming a space the manager cannot find, is not
            // granted.
            if (OptionExt.IsSome(resource.JournalEventFullRecord.SpaceName))
            {
                var space = _spacesManager.GetSpace(resource.JournalEventFullRecord.SpaceName.Value);

                if (space != null)
                {
                    // The space is wrapped in a plain ResourceBase rather than a catalog resource
                    // before the check.
                    var hasAccessToCatalog =
                        (await resource.AuthorizationService.AuthorizeAsync(context.User,
                            new ResourceBase(space),
                            ContactOperations.TaskLogViewRequirement)).Succeeded;

                    if (hasAccessToCatalog)
                    {
                        context.Succeed(requirement);
                    }
                }
            }
        }
    }
}
