/*
 * Lets a user view the journal entry of a finished computation started from the catalog. The user
 * must first pass the catalog item list requirement on the entry's space, checked through the
 * authorization service carried by the resource. After that, the space's access restriction
 * decides. On a Windows domain space, the entry must have been started by the same Windows user.
 * Anonymous and password spaces grant access on the catalog check alone.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model.Auth;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.FSLogic;
using IAuthorizationService = Microsoft.AspNetCore.Authorization.IAuthorizationService;

namespace Morph.Server.WebConsole.Authorization
{
    public sealed class CatalogComputationJournalEntityAuthorizationHandler : AuthorizationHandler<JournalEntityViewAuthorizationRequirement, JournalEntityResource>
    {
        private readonly ISpacesManager _spacesManager;

        public CatalogComputationJournalEntityAuthorizationHandler(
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

            if (resource.JournalEventFullRecord.SerializedEventSource.SourceType != "Catalog")
            {
                return;
            }

            // Entries without a space name, or naming a space the manager cannot find, fall
            // through without success.
            if (OptionExt.IsSome(resource.JournalEventFullRecord.SpaceName))
            {
                var space = _spacesManager.GetSpace(resource.JournalEventFullRecord.SpaceName.Value);

                if (space != null)
                {
                    var hasAccessToCatalog =
                        (await resource.AuthorizationService.AuthorizeAsync(context.User, new CatalogResource(space), DataCatalogOperationsList.CatalogItemsListRequirement)).Succeeded;

                    if (hasAccessToCatalog)
                    {
                        // Any access restriction other than the three named below grants nothing,
                        // because no branch matches it.
                        if (space.SpaceSecurity.SpaceAuthentication.AccessRestriction == SpaceAccessRestriction.WindowsDomain)
                        {
                            // A user who is not a domain identity yields null on a domain space,
                            // which leaves the requirement unmet.
                            var userIdentity = context.User.Identity.AsDomainUserIdentityOrDefault();
                            if (userIdentity != null)
                            {
                                // Both conditions must hold. For example, an entry whose
                                // InitiatorDetail equals the user's UserDomainName is still
                                // refused if its AuthenticationType is not "WindowsIdentity".
                                if (resource.JournalEventFullRecord.InitiatorContext.AuthenticationType == "WindowsIdentity" &&
                                    resource.JournalEventFullRecord.InitiatorContext.InitiatorDetail == userIdentity.UserDomainName)
                                {
                                    context.Succeed(requirement);
                                }
                            }
                        }
                        else if (space.SpaceSecurity.SpaceAuthentication.AccessRestriction == SpaceAccessRestriction.Anonymous
                        || space.SpaceSecurity.SpaceAuthentication.AccessRestriction == SpaceAccessRestriction.Password)
                        {
                            // On these spaces, every user who may list catalog items can see every
                            // catalog computation, whoever started it.
                            context.Succeed(requirement);
                        }
                    }
                }
            }
        }
    }
}
