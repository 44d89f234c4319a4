/*
 * Grants space permissions to super admins directly, without the space-access gate or the
 * access-mode checks the regular handler applies. For an admin, the only conditions are that the
 * resource carries a space and that the relevant feature is available: web files or tasks enabled,
 * web pages configured, or the API server enabled. Remote-administration view is granted to any
 * admin whose resource carries a space. Non-admins and unlisted permissions leave the requirement
 * to other handlers.
 */
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Model;
using Microsoft.AspNetCore.Authorization;

namespace Morph.Server.WebConsole.Authorization
{
    public class SpacePermissionSystemAdminAuthorizationHandler : AuthorizationHandler<
        SpacePermissionAuthorizationRequirement, ResourceBase>
    {
        private readonly IIsSuperAdminResolvingPiece _adminResolvingPiece;

        public SpacePermissionSystemAdminAuthorizationHandler(
            IIsSuperAdminResolvingPiece adminResolvingPiece)
        {
            _adminResolvingPiece = adminResolvingPiece;
        }

        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context,
            SpacePermissionAuthorizationRequirement requirement, ResourceBase resource)
        {
            var isAdmin = _adminResolvingPiece.IsSuperAdmin(context.User);

            // This handler does not use the space base class, so it checks the resource and space
            // itself. A null resource or space leaves the requirement unmet.
            if (isAdmin && resource != null && resource.Space != null)
            {
                // space remote administration aka ShowSpaceMembers space permission
                // it is a special, so we assume that in can not be propagated from system permission
                // and calculate it manually
                if (requirement.SpacePermission == SpacePermission.SpaceRemoteAdministrationSpaceView)
                {
                    context.Succeed(requirement);
                    return Task.CompletedTask;
                }

                // Admins get every file permission whenever web files are enabled, whatever
                // WebFilesAccess says.
                if (requirement.SpacePermission == SpacePermission.FileRepositoryRead ||
                    requirement.SpacePermission == SpacePermission.FileRepositoryDownload ||
                    requirement.SpacePermission == SpacePermission.FileRepositoryWrite ||
                    requirement.SpacePermission == SpacePermission.FileRepositoryUpload)
                {
                    if (resource.Space.SpaceFeatures.WebFiles.IsEnabled)

                    {
                        context.Succeed(requirement);
                        return Task.CompletedTask;
                    }
                }

                // Likewise, every task permission is granted when tasks are enabled, and
                // TaskAccess is ignored.
                if (requirement.SpacePermission == SpacePermission.TaskSchedulesView ||
                    requirement.SpacePermission == SpacePermission.TaskSchedulesTerminate ||
                    requirement.SpacePermission == SpacePermission.TaskSchedulesCreateNew
                    || requirement.SpacePermission == SpacePermission.TaskSchedulesEdit ||
                    requirement.SpacePermission == SpacePermission.TaskStart ||
                    requirement.SpacePermission == SpacePermission.TaskStop ||
                    requirement.SpacePermission == SpacePermission.TaskEdit ||
                    requirement.SpacePermission == SpacePermission.TaskLogsView ||
                    requirement.SpacePermission == SpacePermission.TaskExportBackup)
                {
                    if (resource.Space.SpaceFeatures.Tasks.IsEnabled)

                    {
                        context.Succeed(requirement);
                        return Task.CompletedTask;
                    }
                }

                // Here web pages need only IsConfigured, whereas the regular handler also requires
                // IsEnabled.
                if (requirement.SpacePermission == SpacePermission.WebPagesView &&
                    resource.Space.SpaceFeatures.WebPages.IsConfigured)
                {
                    context.Succeed(requirement);
                    return Task.CompletedTask;
                }

                // The feature's IsEnabled is enough; the Switch flag that the regular handler also
                // checks is not consulted.
                if (requirement.SpacePermission == SpacePermission.CustomWebApiComputationRun &&
                    resource.Space.SpaceFeatures.ApiServer.IsEnabled)

                {
                    context.Succeed(requirement);
                    return Task.CompletedTask;
                }
            }

            // Reached when the needed feature is off, for example a task permission on a space
            // with tasks disabled.
            return Task.CompletedTask;
        }
    }
}
