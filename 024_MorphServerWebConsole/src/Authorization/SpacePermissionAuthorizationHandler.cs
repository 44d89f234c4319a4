/*
 * Decides space-level permissions for ordinary users once the base class has admitted them to the
 * space. Each permission belongs to one family: tasks, web files, web pages or custom API. Each
 * family check first rejects permissions outside its family, then requires the matching feature to
 * be enabled, then compares the space's access mode with what the permission needs.
 * HandleRequirement succeeds when any family check passes. Nothing here calls Fail, so another
 * handler for the same requirement, such as the system admin one, can still grant it.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.WebConsole.Authorization
{
    public sealed class SpacePermissionAuthorizationHandler : SpaceAuthorizationHandlerBase<
        SpacePermissionAuthorizationRequirement, ResourceBase>
    {
        /// <summary>
        /// Non-task permissions return false so the caller can move on to the other families.
        /// </summary>
        internal bool IsTaskAccessPermitted(SpacePermissionAuthorizationRequirement requirement,
            FSLogic.Models.Spaces.ServerSpaceSecurity serverSpaceSecurity,
            FSLogic.Models.Spaces.TasksFeatureConfiguration spaceTasksFeatureConfiguration)
        {
            if (requirement.SpacePermission != SpacePermission.TaskLogsView &&
                requirement.SpacePermission != SpacePermission.TaskSchedulesTerminate &&
                requirement.SpacePermission != SpacePermission.TaskSchedulesView &&
                requirement.SpacePermission != SpacePermission.TaskSchedulesCreateNew &&
                requirement.SpacePermission != SpacePermission.TaskSchedulesEdit &&
                requirement.SpacePermission != SpacePermission.TaskStart &&
                requirement.SpacePermission != SpacePermission.TaskStop &&
                requirement.SpacePermission != SpacePermission.TaskEdit &&
                requirement.SpacePermission != SpacePermission.TaskExportBackup)
            {
                return false;
            }

            // A disabled tasks feature denies every task permission, whatever the access mode.
            if (!(spaceTasksFeatureConfiguration.IsEnabled))
            {
                return false;
            }

            var permit = false;
            switch (requirement.SpacePermission)
            {
                // Viewing, terminating and editing schedules accept any task access mode except
                // None.
                case SpacePermission.TaskSchedulesView:
                    permit = serverSpaceSecurity.TaskAccess !=
                             FSLogic.TaskAccessMode.None; //all types of access are suitable ablve None
                    break;
                case SpacePermission.TaskSchedulesTerminate:
                    permit = serverSpaceSecurity.TaskAccess !=
                             FSLogic.TaskAccessMode.None; //all types of access are suitable ablve None
                    break;
                case SpacePermission.TaskSchedulesEdit:
                    permit = serverSpaceSecurity.TaskAccess !=
                             FSLogic.TaskAccessMode.None; //all types of access are suitable ablve None
                    break;
                // Creating schedules needs FullAccess, so a DirectEdit user is refused.
                case SpacePermission.TaskSchedulesCreateNew:
                    permit = serverSpaceSecurity.TaskAccess ==
                             FSLogic.TaskAccessMode
                                 .FullAccess; //only full access allowed as direct edit does not allow for schedules
                    break;
                case SpacePermission.TaskEdit:
                    permit = serverSpaceSecurity.TaskAccess ==
                             FSLogic.TaskAccessMode
                                 .FullAccess; //only full access allowed as direct edit does not allow for schedules
                    break;

                // Starting a task accepts FullAccess or DirectEdit. Any other non-None mode is
                // refused, unlike the cases that only exclude None.
                case SpacePermission.TaskStart:
                    permit = serverSpaceSecurity.TaskAccess ==
                             FSLogic.TaskAccessMode.FullAccess ||
                             serverSpaceSecurity
                                 .TaskAccess == FSLogic.TaskAccessMode.DirectEdit;
                    break;
                // Stopping needs FullAccess, so a DirectEdit user can start a task but cannot stop
                // it.
                case SpacePermission.TaskStop:
                    permit = serverSpaceSecurity.TaskAccess ==
                             FSLogic.TaskAccessMode
                                 .FullAccess; //only full access allowed as direct edit does not allow for schedules
                    break;
                // Task logs are visible at any mode except None.
                case SpacePermission.TaskLogsView:
                    permit =
                        serverSpaceSecurity.TaskAccess !=
                        FSLogic.TaskAccessMode.None; //all types of access are suitable ablve None
                    break;

                case SpacePermission.TaskExportBackup:
                    permit =
                        serverSpaceSecurity.TaskAccess ==
                        FSLogic.TaskAccessMode.FullAccess; //only full access allowed as direct edit does not allow for schedules
                    break;

                // Only values missing from this switch reach here, and the guard above already
                // excludes them.
                default:
                    return false;
            }

            return permit;
        }

        /// <summary>
        /// Follows the same three steps as the task check, applied to the web files feature and the
        /// WebFilesAccess mode.
        /// </summary>
        internal bool IsFileAccessPermitted(SpacePermissionAuthorizationRequirement requirement,
            FSLogic.Models.Spaces.ServerSpaceSecurity serverSpaceSecurity,
            FSLogic.Models.Spaces.WebFilesFeatureConfiguration webFilesFeatureConfiguration)
        {
            if (requirement.SpacePermission != SpacePermission.FileRepositoryRead &&
                requirement.SpacePermission != SpacePermission.FileRepositoryDownload &&
                requirement.SpacePermission != SpacePermission.FileRepositoryWrite &&
                requirement.SpacePermission != SpacePermission.FileRepositoryUpload)
            {
                return false;
            }

            if (!(webFilesFeatureConfiguration.IsEnabled))
            {
                return false;
            }

            var permit = false;

            switch (requirement.SpacePermission)
            {
                // Reading accepts any mode except None, including WriteOnly.
                case SpacePermission.FileRepositoryRead:
                    permit = serverSpaceSecurity.WebFilesAccess !=
                             FSLogic.WebFilesAccessMode.None; //any file access permission suites
                    break;
                // Download needs FullAccess or ReadOnly. A WriteOnly space passes
                // FileRepositoryRead but not download.
                case SpacePermission.FileRepositoryDownload:
                    permit = serverSpaceSecurity.WebFilesAccess ==
                             FSLogic.WebFilesAccessMode.FullAccess
                             || serverSpaceSecurity.WebFilesAccess ==
                             FSLogic.WebFilesAccessMode.ReadOnly;
                    break;
                // Write and upload share one rule, FullAccess or WriteOnly, so a ReadOnly space
                // can download but never write or upload.
                case SpacePermission.FileRepositoryWrite:
                    permit = serverSpaceSecurity.WebFilesAccess ==
                             FSLogic.WebFilesAccessMode.FullAccess
                             || serverSpaceSecurity.WebFilesAccess ==
                             FSLogic.WebFilesAccessMode.WriteOnly;
                    break;

                case SpacePermission.FileRepositoryUpload:
                    permit = serverSpaceSecurity.WebFilesAccess ==
                             FSLogic.WebFilesAccessMode.FullAccess
                             || serverSpaceSecurity.WebFilesAccess ==
                             FSLogic.WebFilesAccessMode.WriteOnly;
                    break;
                default:
                    return false;
            }

            return permit;
        }

        /// <summary>
        /// Reached only after the base class has admitted the user, so resource.Space is non-null.
        /// </summary>
        internal override Task HandleRequirement(AuthorizationHandlerContext context,
            SpacePermissionAuthorizationRequirement requirement, ResourceBase resource)
        {
            // space remote administration aka ShowSpaceMembers space permission
            // it is a special, so we assume that in can not be propagated from system permission
            // and calculate it manually
            if (requirement.SpacePermission == SpacePermission.SpaceRemoteAdministrationSpaceView)
            {
                context.Succeed(requirement);
                return Task.CompletedTask;
            }


            // The checks stop at the first success. The API check, which throws on a null
            // ApiServer configuration, runs only when the three earlier checks all return false.
            if (
                this.IsTaskAccessPermitted(requirement, resource.Space.SpaceSecurity,
                    resource.Space.SpaceFeatures.Tasks) ||
                this.IsFileAccessPermitted(requirement, resource.Space.SpaceSecurity,
                    resource.Space.SpaceFeatures.WebFiles) || this.IsWebPagesAccessPermitted(requirement,
                    resource.Space.SpaceFeatures.WebPages) || this.IsCustomApiServerPermitted(requirement,
                resource.Space.SpaceFeatures.ApiServer))
            {
                context.Succeed(requirement);
                return Task.CompletedTask;
            }

            return Task.CompletedTask;
        }


        /// <summary>
        /// Web pages are viewable only when the feature is both enabled and configured.
        /// </summary>
        private bool IsWebPagesAccessPermitted(SpacePermissionAuthorizationRequirement requirement,
            FSLogic.Models.Spaces.WebPagesFeatureConfiguration pagesFeatureConfiguration)
        {
            if (requirement.SpacePermission != SpacePermission.WebPagesView)
            {
                return false;
            }

            if (!(pagesFeatureConfiguration.IsEnabled))
            {
                return false;
            }

            var permit = false;

            switch (requirement.SpacePermission)
            {
                case SpacePermission.WebPagesView:
                    permit = (pagesFeatureConfiguration.IsConfigured);
                    break;
                default:
                    return false;
            }

            return permit;
        }

        private bool IsCustomApiServerPermitted(SpacePermissionAuthorizationRequirement requirement,
            FSLogic.Models.Spaces.ApiServerFeatureConfiguration serverFeatureConfiguration)
        {
            // Unlike the other family checks, a null configuration throws here, before the
            // permission is even looked at.
            if (serverFeatureConfiguration == null)
            {
                throw new System.ArgumentNullException(nameof(serverFeatureConfiguration));
            }

            if (requirement.SpacePermission != SpacePermission.CustomWebApiComputationRun)
            {
                return false;
            }

            if (!(serverFeatureConfiguration.IsEnabled))
            {
                return false;
            }

            var permit = false;

            switch (requirement.SpacePermission)
            {
                case SpacePermission.CustomWebApiComputationRun:
                    // Besides IsEnabled on the feature itself, the configuration's Switch must be
                    // enabled too.
                    permit = (serverFeatureConfiguration.Switch.IsEnabled);
                    break;
                default:
                    return false;
            }

            return permit;
        }
    }
}
