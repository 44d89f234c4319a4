/*
 * Lets a user view the journal entry of a finished computation started by an API endpoint, if the
 * user passes the custom API server requirement on the entry's space. This handler does not decide
 * that itself. It builds a catalog resource for the space and asks the authorization service
 * carried by the resource, so the outcome depends on whichever handlers that service runs.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using IAuthorizationService = Microsoft.AspNetCore.Authorization.IAuthorizationService;

namespace Morph.Server.WebConsole.Authorization
{
    public sealed class ApiEndpointComputationJournalEntityAuthorizationHandler : AuthorizationHandler<JournalEntityViewAuthorizationRequirement, JournalEntityResource>
    {
        private readonly ISpacesManager _spacesManager;

        public ApiEndpointComputationJournalEntityAuthorizationHandler(
            ISpacesManager spacesManager)
        {
            _spacesManager = spacesManager;
        }

        protected override async Task HandleRequirementAsync(AuthorizationHandlerContext context, JournalEntityViewAuthorizationRequirement requirement,
            JournalEntityResource resource)
        {
            // Any other event name leaves the requirement untouched, and the comparison is an
            // exact, case-sensitive string match.
            if (resource.JournalEventFullRecord.EventMetadata.EventName != "computation.finished")
            {
                return;
            }

            if (resource.JournalEventFullRecord.SerializedEventSource.SourceType != "APIEndpoint")
            {
                return;
            }

            // An entry with no space name, or one naming a space the manager does not return, is
            // never granted here.
            if (OptionExt.IsSome(resource.JournalEventFullRecord.SpaceName))
            {
                var space = _spacesManager.GetSpace(resource.JournalEventFullRecord.SpaceName.Value);

                if (space != null)
                {
                    var hasAccessToCatalog =
                        (await resource.AuthorizationService.AuthorizeAsync(context.User,
                            new CatalogResource(space),
                            ContactOperations.CustomApiServerRequirement)).Succeeded;

                    if (hasAccessToCatalog)
                    {
                        context.Succeed(requirement);
                    }
                }
            }
        }
    }
}
