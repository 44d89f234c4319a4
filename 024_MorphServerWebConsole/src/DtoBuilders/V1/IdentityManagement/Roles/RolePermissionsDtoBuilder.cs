/*
 * Translates space role permissions to and from their API DTO values through one fixed table of
 * pairs, from which two lookup dictionaries are built once when the class is first used. ToDto and
 * ToModel are inverses for every listed pair, so a value that goes through both comes back
 * unchanged, and values outside the table make either method throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.Dto.V1.IdentityManagement.RolePermissionsConfiguration;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.Roles;

public static class RolePermissionsDtoBuilder
{
    /// <summary>
    /// Single source for both directions: adding a permission means adding one pair here, and each
    /// model value and each DTO value may appear in at most one pair.
    /// </summary>
    private static readonly List<(SpaceRolePermission Model, RolePermissionDto Dto)> PermissionPairs = new()
    {
        // The task permissions stand in the DTO under their earlier names; every other space role permission has the
        // DTO case of its own name. The other DTO values (launcher links, queues, schedules, workers, users and
        // groups, space configuration) have no space role permission: ToModel throws for them.
        (SpaceRolePermission.TasksSeeAndRun, RolePermissionDto.ApplicationLaunchExecuteTasksPermission),
        (SpaceRolePermission.TasksEditNotProjectPath, RolePermissionDto.ApplicationLaunchManageTaskTemplatesPermission),
        (SpaceRolePermission.TasksEditProjectPath, RolePermissionDto.ApplicationLaunchManageTaskTemplateConfigurationPermission),
        (SpaceRolePermission.RepositoryReadConnectors, RolePermissionDto.RepositoryReadConnectorsPermission),
        (SpaceRolePermission.RepositoryCreateEditDeleteConnectors, RolePermissionDto.RepositoryCreateEditDeleteConnectorsPermission),
        (SpaceRolePermission.RepositoryCopyConnectors, RolePermissionDto.RepositoryCopyConnectorsPermission),
        (SpaceRolePermission.RepositoryConfigureBaseSettings, RolePermissionDto.RepositoryConfigureBaseSettingsPermission),
        (SpaceRolePermission.RepositoryAuthorizePerSpace, RolePermissionDto.RepositoryAuthorizePerSpacePermission),
        (SpaceRolePermission.RepositoryAuthorizePerUser, RolePermissionDto.RepositoryAuthorizePerUserPermission),
        (SpaceRolePermission.CatalogReadAssets, RolePermissionDto.CatalogReadAssetsPermission),
        (SpaceRolePermission.CatalogCreateStaticAssets, RolePermissionDto.CatalogCreateStaticAssetsPermission),
        (SpaceRolePermission.CatalogCreateComputedAssets, RolePermissionDto.CatalogCreateComputedAssetsPermission),
        (SpaceRolePermission.CatalogDownloadDatasetFiles, RolePermissionDto.CatalogDownloadDatasetFilesPermission),
        (SpaceRolePermission.FilesDownload, RolePermissionDto.FilesDownloadPermission),
        (SpaceRolePermission.FilesUploadAndDelete, RolePermissionDto.FilesUploadAndDeletePermission),
        (SpaceRolePermission.FilesSeeHideUnHideFolders, RolePermissionDto.FilesSeeHideUnHideFoldersPermission),
        (SpaceRolePermission.WebAutomationManageExternalUsers, RolePermissionDto.WebAutomationManageExternalUsersPermission),
        (SpaceRolePermission.WebAutomationViewAddEditDeleteWebTasks, RolePermissionDto.WebAutomationViewAddEditDeleteWebTasksPermission),
        (SpaceRolePermission.RemoteFilesLocationsAccess, RolePermissionDto.RemoteFilesLocationsAccessPermission),
        (SpaceRolePermission.SftpServerList, RolePermissionDto.SftpServerListPermission),
        (SpaceRolePermission.SftpServerDownload, RolePermissionDto.SftpServerDownloadPermission),
        (SpaceRolePermission.SftpServerUploadAndDelete, RolePermissionDto.SftpServerUploadAndDeletePermission),
        (SpaceRolePermission.BoardsSee, RolePermissionDto.BoardsSeePermission),
        (SpaceRolePermission.BoardsCreateEditDelete, RolePermissionDto.BoardsCreateEditDeletePermission),
        (SpaceRolePermission.IssuesCreateModifyForwardSnooze, RolePermissionDto.IssuesCreateModifyForwardSnoozePermission),
        (SpaceRolePermission.IssuesArchiveAndRestore, RolePermissionDto.IssuesArchiveAndRestorePermission),
        (SpaceRolePermission.QuerybooksOpenAndRunQueries, RolePermissionDto.QuerybooksOpenAndRunQueriesPermission),
        (SpaceRolePermission.QuerybooksModify, RolePermissionDto.QuerybooksModifyPermission),
        (SpaceRolePermission.QuerybooksModifyAndSave, RolePermissionDto.QuerybooksModifyAndSavePermission),
    };

    /// <summary>
    /// Must stay declared after PermissionPairs, because static initializers run in text order and
    /// ToDictionary would otherwise see a null list. A repeated model value in the pairs makes
    /// ToDictionary throw ArgumentException, surfacing as TypeInitializationException on the first
    /// call to either method.
    /// </summary>
    private static readonly Dictionary<SpaceRolePermission, RolePermissionDto> DtoByModel =
        PermissionPairs.ToDictionary(x => x.Model, x => x.Dto);

    /// <summary>
    /// Built from the same pairs in reverse, so a repeated DTO value fails type initialization the
    /// same way; for example ApplicationLaunchExecuteTasksPermission maps back to TasksSeeAndRun.
    /// </summary>
    private static readonly Dictionary<RolePermissionDto, SpaceRolePermission> ModelByDto =
        PermissionPairs.ToDictionary(x => x.Dto, x => x.Model);

    /// <summary>
    /// A permission with no pair throws a plain Exception rather than returning a default, so
    /// callers that map whole arrays fail on the first unlisted value.
    /// </summary>
    public static RolePermissionDto ToDto(SpaceRolePermission model)
    {
        if (!DtoByModel.TryGetValue(model, out var dto))
            throw new Exception("RolePermission map failed");
        return dto;
    }

    /// <summary>
    /// Reverse lookup in ModelByDto with the same failure rule: any DTO value absent from the pairs
    /// throws, so a DTO carrying such a value cannot be turned into a model permission.
    /// </summary>
    public static SpaceRolePermission ToModel(RolePermissionDto dto)
    {
        if (!ModelByDto.TryGetValue(dto, out var model))
            throw new Exception("RolePermission map failed");
        return model;
    }
}
