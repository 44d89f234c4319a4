/*
 * Serializable enums naming the space, shared connector and web automation permissions that an
 * evaluation can report. Unnumbered members take the previous value plus one.
 */
using System;

namespace Morph.Server.FSLogic.Authorization.DiscoveryEvaluator;

[Serializable]
public enum SpacePermission
{
    /// <summary>
    /// Values run from 0 to 21 in declaration order. Reordering or inserting members shifts every
    /// later value.
    /// </summary>
    TasksList = 0,
    TaskLogView,
    TaskLogDeletion,
    TaskCreate,
    TaskModify,
    TaskExecution,
    TaskDeletion,
    FilesList,
    FileUpload,
    FileDownload,
    FileDeletion,
    TaskDocumentation,
    TaskChangeProjectFile,
    RetrieveStatus,
    WebPagesView,
    CatalogAccess,
    CustomApiServer,
    WebAutomation,
    RemoteFilesLocations,
    FilesSeeHideUnHideFolders,
    TaskTriggersAdvancedAllowed,
    Connectors,
}

[Serializable]
public enum SharedConnectorsEvaluatedPermission
{
    CopyToClipboardConnector = 0,
    CreateConnector,
    DeleteConnector,
    ListConnectors,
    UpdateConnector,
    ConfigureBaseSettings,
    AuthorizePerSpace,
    AuthorizePerUser,
}

[Serializable]
public enum WebAutomationEvaluatedPermission
{
    /// <summary>
    /// Numbering starts at 1, so the default value 0 names no member. The last member is 14.
    /// </summary>
    ManageExternalUsers = 1,
    WebTasksView,
    WebTaskAdd,
    WebTaskEdit,
    WebTaskDelete,
    WebTasksSync,
    OrphanWebTaskRemove,
    // The permissions the web automation environment mapper (024 WebAutomationEnvironmentDtoMapper) hands on as well
    AllowViewSpaceDynamicModels,
    AllowViewTask,
    AllowViewPublicTask,
    AllowEditTask,
    AllowEditPublicTask,
    AllowViewCtl,
    AllowViewPublicTaskPage,
}
