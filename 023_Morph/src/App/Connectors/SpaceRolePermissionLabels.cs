/*
 * Fills two static lookup tables on a type-mapping class. One maps each space-role permission to a
 * short text code, and the other maps each code back to its permission. Both are set in a static
 * constructor, so they are ready before any member of this class is first used.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace App.Connectors
{
    /// <summary>
    /// Has no members except a marker field. All of its work happens in the static constructor.
    /// </summary>
    internal static class SpaceRolePermissionLabels
    {
        /// <summary>
        /// Because the class declares an explicit static constructor, the first read or write of
        /// this field runs that constructor and so fills both maps. The attribute hides the field
        /// from debugger views.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int InitState;

        /// <summary>
        /// Assigns the maps in a set order. The reverse map is built from the forward map, so the
        /// forward map has to be assigned first.
        /// </summary>
        static SpaceRolePermissionLabels()
        {
            // Each code has to be unique across the whole list, or the reverse map below cannot be
            // one-to-one. A new permission needs its own pair here, or it gets no code and no
            // reverse lookup.
            SpaceRolePermissionsConfigurationMap.permissionToCode = ExtraTopLevelOperators.CreateDictionary(new[]
            {
                Tuple.Create(SpaceRolePermission.RepositoryReadConnectors,                "RepoR"),
                Tuple.Create(SpaceRolePermission.RepositoryCreateEditDeleteConnectors,    "RepoCED"),
                Tuple.Create(SpaceRolePermission.RepositoryCopyConnectors,                "RepoCpy"),
                Tuple.Create(SpaceRolePermission.RepositoryConfigureBaseSettings,         "RepoCfg"),
                Tuple.Create(SpaceRolePermission.RepositoryAuthorizePerSpace,             "RepoAuthSp"),
                Tuple.Create(SpaceRolePermission.RepositoryAuthorizePerUser,              "RepoAuthUsr"),
                Tuple.Create(SpaceRolePermission.CatalogReadAssets,                       "CatR"),
                Tuple.Create(SpaceRolePermission.CatalogCreateStaticAssets,               "CatCst"),
                Tuple.Create(SpaceRolePermission.CatalogCreateComputedAssets,             "CatCcm"),
                Tuple.Create(SpaceRolePermission.CatalogDownloadDatasetFiles,             "CatDwnDts"),
                Tuple.Create(SpaceRolePermission.TasksSeeAndRun,                          "TasksRR"),
                Tuple.Create(SpaceRolePermission.TasksEditNotProjectPath,                 "TasksEnprj"),
                Tuple.Create(SpaceRolePermission.TasksEditProjectPath,                    "TasksEprj"),
                Tuple.Create(SpaceRolePermission.FilesDownload,                           "FilesDwn"),
                Tuple.Create(SpaceRolePermission.FilesUploadAndDelete,                    "FilesUplDel"),
                Tuple.Create(SpaceRolePermission.FilesSeeHideUnHideFolders,               "FilesHideUnHideFlds"),
                Tuple.Create(SpaceRolePermission.WebAutomationManageExternalUsers,        "WAMngExtUsrs"),
                Tuple.Create(SpaceRolePermission.WebAutomationViewAddEditDeleteWebTasks,  "WAWebTaskCRUD"),
                Tuple.Create(SpaceRolePermission.RemoteFilesLocationsAccess,              "RFLAccess"),

                Tuple.Create(SpaceRolePermission.SftpServerList,              "SftpLst"),
                Tuple.Create(SpaceRolePermission.SftpServerDownload,          "SftpDwn"),
                Tuple.Create(SpaceRolePermission.SftpServerUploadAndDelete,   "SftpUplDel"),

                Tuple.Create(SpaceRolePermission.BoardsSee,                             "BoardsSee"),
                Tuple.Create(SpaceRolePermission.BoardsCreateEditDelete,                "BoardsCRUD"),

                Tuple.Create(SpaceRolePermission.IssuesCreateModifyForwardSnooze,       "IssuesCreateModFwdSnz"),
                Tuple.Create(SpaceRolePermission.IssuesArchiveAndRestore,               "IssuesArcRest"),

                Tuple.Create(SpaceRolePermission.QuerybooksOpenAndRunQueries,    "QbOpenRun"),
                Tuple.Create(SpaceRolePermission.QuerybooksModify,               "QbModify"),
                Tuple.Create(SpaceRolePermission.QuerybooksModifyAndSave,        "QbModifySave"),
            });
            // Swaps each key and value of the forward map. For example, the pair
            // RepositoryReadConnectors to "RepoR" becomes "RepoR" to RepositoryReadConnectors.
            SpaceRolePermissionsConfigurationMap.codeToPermission = ExtraTopLevelOperators.CreateDictionary(
                SpaceRolePermissionsConfigurationMap.permissionToCode.Select(x => Tuple.Create(x.Value, x.Key)));
        }
    }
}
