/*
 * Decides which space permissions a caller may see, from the space's feature toggles, the caller's
 * effective role grants and, for one task permission, a server license flag. A static constructor
 * builds the master list of public permissions and also hands it to the discovery evaluator's
 * static field. Four checkers each handle one group of permissions and return false for any
 * permission outside their group. IsPermissionVisible combines the checkers, and
 * PublicVisiblePermissionEnumerator walks the master list lazily to yield only the visible
 * entries.
 */
namespace App.Connectors
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Morph.Server.FSLogic.Authorization.DiscoveryEvaluator;
    using Morph.Server.FSLogic.Models;
    using Morph.Server.FSLogic.Models.Spaces;
    using Morph.Server.FSLogic.Models.UserPermissions;

    internal static class SpacePermissionRules
    {
        /// <summary>
        /// Master list that the enumerator walks, in this order. It is filled once by the static
        /// constructor and is never reassigned.
        /// </summary>
        internal static readonly SpacePermission[] AllPublicVisible;

        /// <summary>
        /// The static constructor runs before any member of this class is first used. The
        /// evaluator's allPublicVisible field is therefore assigned only after this class has been
        /// touched, and reading it before then does not see this list.
        /// </summary>
        static SpacePermissionRules()
        {
            SpacePermission[] webPages = new[] { SpacePermission.WebPagesView };
            SpacePermission[] apiServer = new[] { SpacePermission.CustomApiServer };
            SpacePermission[] tasks = new[]
            {
                SpacePermission.TasksList,
                SpacePermission.TaskLogView,
                SpacePermission.TaskLogDeletion,
                SpacePermission.TaskCreate,
                SpacePermission.TaskExecution,
                SpacePermission.TaskDocumentation,
                SpacePermission.TaskChangeProjectFile,
                SpacePermission.TaskModify,
                SpacePermission.TaskDeletion,
                SpacePermission.TaskTriggersAdvancedAllowed,
            };
            SpacePermission[] files = new[]
            {
                SpacePermission.FilesList,
                SpacePermission.FileUpload,
                SpacePermission.FileDownload,
                SpacePermission.FileDeletion,
                SpacePermission.FilesSeeHideUnHideFolders,
            };
            // WebPagesView also appears in the webPages group, so the list here repeats it.
            SpacePermission[] other = new[]
            {
                SpacePermission.RetrieveStatus,
                SpacePermission.WebPagesView,
                SpacePermission.CatalogAccess,
                SpacePermission.WebAutomation,
                SpacePermission.RemoteFilesLocations,
                SpacePermission.Connectors,
            };
            // The group order fixes the order in which permissions are enumerated. WebPagesView
            // comes first, then CustomApiServer, the tasks, the files, and finally the rest of
            // this group.
            SpacePermission[][] groups = new[] { webPages, apiServer, tasks, files, other };

            // SelectMany flattens 1+1+10+5+6 = 23 entries. Distinct keeps the first occurrence of
            // each permission, so the duplicate WebPagesView from the last group is dropped and 22
            // distinct permissions remain.
            AllPublicVisible = groups.SelectMany(group => group).Distinct().ToArray();
            SpaceCapabilitiesDiscoveryEvaluator.allPublicVisible = AllPublicVisible;
        }

        /// <summary>
        /// Only the Disabled tag counts as off. Any other tag on the feature's switch leaves the
        /// feature on.
        /// </summary>
        private static bool IsTurnedOff(FeatureConfigurationBase feature)
        {
            return feature.@switch.Tag == SpaceFeatureToggle.Tags.Disabled;
        }

        /// <summary>
        /// Handles only the ten task permissions and gives false for everything else. If the
        /// space's Tasks feature is off, every task permission is hidden, whatever the caller's
        /// grants. For example, a role holding TasksSeeAndRun and TasksEditNotProjectPath sees
        /// TasksList, TaskModify and TaskDeletion, but not TaskCreate or TaskChangeProjectFile,
        /// because those two need TasksEditProjectPath.
        /// </summary>
        internal static bool CanSeeTaskPermission(SpaceCapabilitiesDiscoveryEvaluator evaluator, IServerSpace serverSpace, SpacePermission publicVisiblePermission, SpaceEffectivePermissions permissions)
        {
            if (IsTurnedOff(serverSpace.SpaceFeatures.Tasks))
            {
                return false;
            }

            switch (publicVisiblePermission)
            {
                case SpacePermission.TasksList:
                    return permissions.effectivePermissions.Contains(SpaceRolePermission.TasksSeeAndRun);
                case SpacePermission.TaskLogView:
                    return permissions.effectivePermissions.Contains(SpaceRolePermission.TasksSeeAndRun);
                // This permission is hidden for every caller whenever the Tasks feature is on.
                case SpacePermission.TaskLogDeletion:
                    return false;
                case SpacePermission.TaskCreate:
                    return permissions.effectivePermissions.Contains(SpaceRolePermission.TasksEditProjectPath);
                // Either edit grant is enough to allow modification.
                case SpacePermission.TaskModify:
                    if (permissions.effectivePermissions.Contains(SpaceRolePermission.TasksEditProjectPath))
                    {
                        return true;
                    }
                    return permissions.effectivePermissions.Contains(SpaceRolePermission.TasksEditNotProjectPath);
                case SpacePermission.TaskExecution:
                    return permissions.effectivePermissions.Contains(SpaceRolePermission.TasksSeeAndRun);
                case SpacePermission.TaskDeletion:
                    // Deleting needs the see-and-run grant and either task edit grant.
                    return permissions.effectivePermissions.Contains(SpaceRolePermission.TasksSeeAndRun)
                        && (permissions.effectivePermissions.Contains(SpaceRolePermission.TasksEditProjectPath) || permissions.effectivePermissions.Contains(SpaceRolePermission.TasksEditNotProjectPath));
                case SpacePermission.TaskDocumentation:
                    return permissions.effectivePermissions.Contains(SpaceRolePermission.TasksSeeAndRun);
                case SpacePermission.TaskChangeProjectFile:
                    return permissions.effectivePermissions.Contains(SpaceRolePermission.TasksEditProjectPath);
                // The grant alone is not enough here: the evaluator's license feature set must
                // also report hac as true. This is the only checker that uses the evaluator.
                case SpacePermission.TaskTriggersAdvancedAllowed:
                    if (permissions.effectivePermissions.Contains(SpaceRolePermission.TasksEditNotProjectPath))
                    {
                        return evaluator.features.ServerLicenseFeatureSet.hac;
                    }
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Catalog access is shown if the DataCatalog feature is on and the caller holds any one of
        /// the three grants: reading assets, seeing boards, or downloading dataset files.
        /// </summary>
        internal static bool CanSeeCatalogPermission(IServerSpace serverSpace, SpacePermission publicVisiblePermission, SpaceEffectivePermissions permissions)
        {
            if (IsTurnedOff(serverSpace.SpaceFeatures.DataCatalog))
            {
                return false;
            }

            switch (publicVisiblePermission)
            {
                case SpacePermission.CatalogAccess:
                    if (permissions.effectivePermissions.Contains(SpaceRolePermission.CatalogReadAssets)
                        || permissions.effectivePermissions.Contains(SpaceRolePermission.BoardsSee))
                    {
                        return true;
                    }
                    return permissions.effectivePermissions.Contains(SpaceRolePermission.CatalogDownloadDatasetFiles);
                default:
                    return false;
            }
        }

        /// <summary>
        /// When the WebFiles feature is on, FilesList and FileDownload both come from the single
        /// FilesDownload grant. FileUpload and FileDeletion both come from FilesUploadAndDelete.
        /// </summary>
        internal static bool CanSeeWebFilesPermission(IServerSpace serverSpace, SpacePermission publicVisiblePermission, SpaceEffectivePermissions permissions)
        {
            if (IsTurnedOff(serverSpace.SpaceFeatures.WebFiles))
            {
                return false;
            }

            switch (publicVisiblePermission)
            {
                case SpacePermission.FilesList:
                    return permissions.effectivePermissions.Contains(SpaceRolePermission.FilesDownload);
                case SpacePermission.FileUpload:
                    return permissions.effectivePermissions.Contains(SpaceRolePermission.FilesUploadAndDelete);
                case SpacePermission.FileDownload:
                    return permissions.effectivePermissions.Contains(SpaceRolePermission.FilesDownload);
                case SpacePermission.FileDeletion:
                    return permissions.effectivePermissions.Contains(SpaceRolePermission.FilesUploadAndDelete);
                case SpacePermission.FilesSeeHideUnHideFolders:
                    return permissions.effectivePermissions.Contains(SpaceRolePermission.FilesSeeHideUnHideFolders);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Unlike the other checkers, there is no shared toggle check at the top; each case decides
        /// for itself. RetrieveStatus is always visible. WebPagesView, CustomApiServer and
        /// Connectors depend only on their feature toggles, not on role grants.
        /// RemoteFilesLocations depends only on its grant, with no toggle check.
        /// </summary>
        internal static bool CanSeeWebOrConnectorPermission(IServerSpace serverSpace, SpacePermission publicVisiblePermission, SpaceEffectivePermissions permissions)
        {
            switch (publicVisiblePermission)
            {
                case SpacePermission.RetrieveStatus:
                    return true;
                case SpacePermission.WebPagesView:
                    return !IsTurnedOff(serverSpace.SpaceFeatures.WebPages);
                case SpacePermission.CustomApiServer:
                    return !IsTurnedOff(serverSpace.SpaceFeatures.ApiServer);
                // Both conditions must hold: the WebAutomation feature is on, and the caller holds
                // either the web-task editing grant or the external-user management grant.
                case SpacePermission.WebAutomation:
                    if (!IsTurnedOff(serverSpace.SpaceFeatures.WebAutomation))
                    {
                        if (permissions.effectivePermissions.Contains(SpaceRolePermission.WebAutomationViewAddEditDeleteWebTasks))
                        {
                            return true;
                        }
                        return permissions.effectivePermissions.Contains(SpaceRolePermission.WebAutomationManageExternalUsers);
                    }
                    return false;
                case SpacePermission.RemoteFilesLocations:
                    return permissions.effectivePermissions.Contains(SpaceRolePermission.RemoteFilesLocationsAccess);
                case SpacePermission.Connectors:
                    return !IsTurnedOff(serverSpace.SpaceFeatures.Connectors);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Each public permission is handled by exactly one checker, and the others return false
        /// for it. Because the checkers' groups do not overlap, the order of the calls changes only
        /// how many checks run before an answer is found, not the result.
        /// </summary>
        internal static bool IsPermissionVisible(SpaceCapabilitiesDiscoveryEvaluator evaluator, IServerSpace serverSpace, SpacePermission publicVisiblePermission, SpaceEffectivePermissions permissions)
        {
            if (CanSeeTaskPermission(evaluator, serverSpace, publicVisiblePermission, permissions))
            {
                return true;
            }
            if (CanSeeWebFilesPermission(serverSpace, publicVisiblePermission, permissions))
            {
                return true;
            }
            if (CanSeeCatalogPermission(serverSpace, publicVisiblePermission, permissions))
            {
                return true;
            }
            return CanSeeWebOrConnectorPermission(serverSpace, publicVisiblePermission, permissions);
        }

        /// <summary>
        /// An enumerable view of the permissions visible to one caller in one space. It holds the
        /// three inputs that IsPermissionVisible needs.
        /// </summary>
        internal sealed class PublicVisiblePermissionEnumerator : IEnumerable<SpacePermission>
        {
            private readonly SpaceCapabilitiesDiscoveryEvaluator evaluator;
            private readonly IServerSpace serverSpace;
            private readonly SpaceEffectivePermissions spaceEffectivePermissions;

            public PublicVisiblePermissionEnumerator(SpaceCapabilitiesDiscoveryEvaluator evaluator, IServerSpace serverSpace, SpaceEffectivePermissions spaceEffectivePermissions)
            {
                this.evaluator = evaluator;
                this.serverSpace = serverSpace;
                this.spaceEffectivePermissions = spaceEffectivePermissions;
            }

            /// <summary>
            /// The iterator is deferred: no check runs until enumeration starts. Each new
            /// enumeration re-runs every check against the stored inputs, and results come back in
            /// the same order as AllPublicVisible.
            /// </summary>
            public IEnumerator<SpacePermission> GetEnumerator()
            {
                foreach (SpacePermission permission in AllPublicVisible)
                {
                    if (IsPermissionVisible(evaluator, serverSpace, permission, spaceEffectivePermissions))
                    {
                        yield return permission;
                    }
                }
            }

            /// <summary>
            /// The non-generic form delegates to the generic iterator, so both give the same
            /// sequence.
            /// </summary>
            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
