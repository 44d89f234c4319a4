using System;


namespace Morph.Server.FSLogic.Models.UserPermissions
{
    /// <summary>
    /// Space-role permissions that can be granted by accounts to roles only, not to identified users.
    /// </summary>
    [Serializable]
    public enum SpaceRolePermission
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        #region Repository and environment

        /// <summary>
        /// See all connectors in folders, cannot open any details.
        /// </summary>
        RepositoryReadConnectors = 10,

        /// <summary>
        /// Create, edit and delete connectors in any folders, NOT including access policies.
        /// </summary>
        RepositoryCreateEditDeleteConnectors = 11,

        /// <summary>
        /// Copy connector details from one location to a new/existing one.
        /// </summary>
        RepositoryCopyConnectors = 12,

        /// <summary>
        /// Modify space home page settings.
        /// </summary>
        RepositoryConfigureBaseSettings = 13,

        /// <summary>
        /// View/edit space access policies, admin authentication settings
        /// </summary>
        RepositoryAuthorizePerSpace = 14,

        /// <summary>
        /// View/edit permissions for each user/group
        /// </summary>
        RepositoryAuthorizePerUser = 15,

        #endregion

        #region Catalog

        /// <summary>
        /// See assets in the space catalog, open any details.
        /// </summary>
        CatalogReadAssets = 20,

        /// <summary>
        /// Create new static assets.
        /// </summary>
        CatalogCreateStaticAssets = 21,

        /// <summary>
        /// Create new computed assets.
        /// </summary>
        CatalogCreateComputedAssets = 22,

        /// <summary>
        /// Download dataset files (via trigger UI, queries UI and asset details UI).
        /// </summary>
        CatalogDownloadDatasetFiles = 23,

        #endregion

        #region Tasks

        /// <summary>
        /// See tasks and run a task (including task's schedule trigger, but not other triggers either requiring input parameter or external events).
        /// </summary>
        TasksSeeAndRun = 30,

        /// <summary>
        /// Create new tasks, edit ones that do not have a project path.
        /// </summary>
        TasksEditNotProjectPath = 31,

        /// <summary>
        /// Edit any tasks (including ones that have a project path).
        /// </summary>
        TasksEditProjectPath = 32,

        #endregion

        #region Files

        /// <summary>
        /// Download files from files/no project path, task projects.
        /// </summary>
        FilesDownload = 40,

        /// <summary>
        /// Upload and delete files to/from files/no project path, task projects.
        /// </summary>
        FilesUploadAndDelete = 41,

        /// <summary>
        /// See or hide/unhide a profile-restricted file/folder/ task project
        /// </summary>
        FilesSeeHideUnHideFolders = 42, //CAN NOT HIDE TASKS!

        #endregion

        #region Automation

        /// <summary>
        /// Add/remove/edit other users that have external access, including passwords.
        /// </summary>
        WebAutomationManageExternalUsers = 50,

        /// <summary>
        /// See, add, edit, remove web tasks
        /// </summary>
        WebAutomationViewAddEditDeleteWebTasks = 51,

        #endregion

        #region Files - 2013.4 R2

        /// <summary>
        /// View, edit, copy and remove ROLE-TO-FILE LOCATION BINDINGS of existing access policies in current space.
        /// <br></br>Exists since 2013.4 r2.
        /// <br></br>Controls the ability to see and manage root file locations bindings. Which folders can be attached to roles.
        /// </summary>
        RemoteFilesLocationsAccess = 60,

        #endregion Files 2013.4 R2

        #region Sftp Server

        /// <summary>
        /// See Sftp Server section in UI for identities that have this role. <br></br>Exists since 2013.4 r2 post-release.
        /// <remarks>No subpermissions: cannot be used for authentication as well.</remarks>
        /// </summary>
        SftpServerList = 70,

        /// <summary>
        /// Can download via SFTP Server for identities that have this role. <br></br>Exists since 2013.4 r2 post-release.
        /// </summary>
        SftpServerDownload = 71,

        /// <summary>
        /// Can upload new and delete existing files via SFTP Server for identities that have this role. <br></br>Exists since 2013.4 r2 post-release.
        /// </summary>
        SftpServerUploadAndDelete = 72,

        #endregion Sftp Server

        #region Boards and Issue Tracker
        /// <summary>
        /// Required to access any boards in the space.
        /// </summary>
        BoardsSee = 80,
        /// <summary>
        /// Required to participate in discussions, create new boards, etc.
        /// </summary>
        BoardsCreateEditDelete = 81,
        /// <summary>
        /// Allows to create/modify own issues, forward issues between spaces with permission,
        /// snooze issues own or visible to them.
        /// 
        /// <br/>See <see cref="Morph.Server.FSLogic.Services.ISpaceRolePermissionService.ForwardIssueAsync"/>, 
        /// <see cref="Morph.Server.FSLogic.Services.ISpaceRolePermissionService.UnSnoozeIssueAsync"/>.
        /// </summary>
        IssuesCreateModifyForwardSnooze = 91,
        /// <summary>
        /// Allows to archive/restore issues. Also required to see archived issues.
        /// </summary>
        IssuesArchiveAndRestore = 92,
        #endregion Boards and Issue Tracker

        #region Querybooks

        /// <summary>
        /// The numbering runs in blocks of ten per area, so new permissions belong in the block for
        /// their area.
        /// </summary>
        QuerybooksOpenAndRunQueries = 100,
        /// <summary>
        /// Modify is separate from ModifyAndSave, so a user can edit without being able to persist
        /// changes.
        /// </summary>
        QuerybooksModify = 101,
        /// <summary>
        /// The numbers may be stored with roles, so existing values must never change.
        /// </summary>
        QuerybooksModifyAndSave = 102,

        #endregion
    }
}
