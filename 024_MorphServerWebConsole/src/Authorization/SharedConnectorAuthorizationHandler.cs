/*
 * Grants shared-connector requirements on a space once the base class has confirmed the user may
 * access that space. Each requested connector permission maps to a rule on the space's desktop
 * repository access mode. For Analyze, the rule also checks the copying flag.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.WebConsole.Authorization
{
    public sealed class SharedConnectorAuthorizationHandler : SpaceAuthorizationHandlerBase<SpaceSharedConnectorAuthorizationRequirement, ResourceBase>
    {
        internal override Task HandleRequirement(AuthorizationHandlerContext context, SpaceSharedConnectorAuthorizationRequirement requirement, ResourceBase resource)
        {
            // resource.Space is non-null here, because the base class returns early when it is
            // missing.
            var isPermitted = this.IsSharedConnectorAccessPermitted(requirement, resource.Space.SpaceSecurity);
            if (isPermitted)
            {
                context.Succeed(requirement);
                return Task.CompletedTask;
            }

            return Task.CompletedTask;
        }

        private bool IsSharedConnectorAccessPermitted(SpaceSharedConnectorAuthorizationRequirement requirement, ServerSpaceSecurity spaceSecurity)
        {
            var sharedConnectorsAccessMode = spaceSecurity.SharedConnectorsAccessMode;
            switch (requirement.SharedConnectorPermission)
            {
                // Folder browsing accepts either metadata level.
                case SharedConnectorPermission.FolderStructureView:
                   return sharedConnectorsAccessMode.RepositoryAccessForDesktop == FSLogic.RepositoryAccessForDesktop.MetadataOnly ||
                           sharedConnectorsAccessMode.RepositoryAccessForDesktop == FSLogic.RepositoryAccessForDesktop.MetadataAndReadOnlyData;
                // Reading file contents, pagination parameters and system row numbers all need
                // MetadataAndReadOnlyData. MetadataOnly is not enough.
                case SharedConnectorPermission.DownloadFilesAsContent:
                case SharedConnectorPermission.PaginationParametersForRead:
                case SharedConnectorPermission.SystemRowNumber:
                    return sharedConnectorsAccessMode.RepositoryAccessForDesktop == FSLogic.RepositoryAccessForDesktop.MetadataAndReadOnlyData;
                // Analyze needs some metadata access plus CopyingAllowed. For example,
                // MetadataAndReadOnlyData with copying disabled is refused.
                case SharedConnectorPermission.Analyze:
                    return (sharedConnectorsAccessMode.RepositoryAccessForDesktop == FSLogic.RepositoryAccessForDesktop.MetadataOnly ||
                            sharedConnectorsAccessMode.RepositoryAccessForDesktop == FSLogic.RepositoryAccessForDesktop.MetadataAndReadOnlyData) &&
                           sharedConnectorsAccessMode.CopyingAllowed;
                default:
                    // A permission value with no case throws out of the handler rather than
                    // leaving the requirement unmet.
                    throw new System.NotSupportedException();
            }
        }
    }
}
