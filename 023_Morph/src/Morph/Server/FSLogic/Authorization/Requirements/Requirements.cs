using System;

using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace Morph.Server.FSLogic.Authorization.Requirements
{
    // The requirements operations put on their initiator: F# records (a constructor and one property
    // per field, under the field's own name) with structural equality. The handler registered for a
    // requirement's type decides it.


    /// <summary>
    /// Server administration; with requireRescueLogin only through the administrator rescue login.
    /// </summary>
    [Serializable]
    public sealed class AdminAuthorizationRequirement : IAuthorizationRequirement, IEquatable<AdminAuthorizationRequirement>
    {
        public AdminAuthorizationRequirement()
            : this(false)
        {
        }

        public AdminAuthorizationRequirement(bool requireRescueLogin)
        {
            this.requireRescueLogin = requireRescueLogin;
        }

        public bool requireRescueLogin { get; }

        public bool Equals(AdminAuthorizationRequirement other) => other is not null && Equals(this.requireRescueLogin, other.requireRescueLogin);
        public override bool Equals(object obj) => this.Equals(obj as AdminAuthorizationRequirement);
        public override int GetHashCode() => this.requireRescueLogin.GetHashCode();
    }

    /// <summary>
    /// Allowed when the web console runs inside the server monitor.
    /// </summary>
    [Serializable]
    public sealed class AllowedWhenIntegratedInMonitorRequirement : IAuthorizationRequirement, IEquatable<AllowedWhenIntegratedInMonitorRequirement>
    {
        public bool Equals(AllowedWhenIntegratedInMonitorRequirement other) => other is not null;
        public override bool Equals(object obj) => obj is AllowedWhenIntegratedInMonitorRequirement;
        public override int GetHashCode() => 0;
    }

    /// <summary>
    /// An operation on the boards of a space.
    /// </summary>
    [Serializable]
    public sealed class BoardAuthorizationRequirement : IAuthorizationRequirement, IEquatable<BoardAuthorizationRequirement>
    {
        public BoardAuthorizationRequirement(BoardsOperationName operationName)
        {
            this.operationName = operationName;
        }

        public BoardsOperationName operationName { get; }

        public bool Equals(BoardAuthorizationRequirement other) => other is not null && Equals(this.operationName, other.operationName);
        public override bool Equals(object obj) => this.Equals(obj as BoardAuthorizationRequirement);
        public override int GetHashCode() => this.operationName?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// An operation on the data catalog of a space.
    /// </summary>
    [Serializable]
    public sealed class CatalogAuthorizationRequirement : IAuthorizationRequirement, IEquatable<CatalogAuthorizationRequirement>
    {
        public CatalogAuthorizationRequirement(CatalogOperationName catalogOperationName)
        {
            this.catalogOperationName = catalogOperationName;
        }

        public CatalogOperationName catalogOperationName { get; }

        public bool Equals(CatalogAuthorizationRequirement other) => other is not null && Equals(this.catalogOperationName, other.catalogOperationName);
        public override bool Equals(object obj) => this.Equals(obj as CatalogAuthorizationRequirement);
        public override int GetHashCode() => this.catalogOperationName?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// An operation on one catalog item.
    /// </summary>
    [Serializable]
    public sealed class CatalogItemAuthorizationRequirement : IAuthorizationRequirement, IEquatable<CatalogItemAuthorizationRequirement>
    {
        public CatalogItemAuthorizationRequirement(CatalogItemOperationName operationName)
        {
            this.operationName = operationName;
        }

        public CatalogItemOperationName operationName { get; }

        public bool Equals(CatalogItemAuthorizationRequirement other) => other is not null && Equals(this.operationName, other.operationName);
        public override bool Equals(object obj) => this.Equals(obj as CatalogItemAuthorizationRequirement);
        public override int GetHashCode() => this.operationName?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// An operation on one computation.
    /// </summary>
    [Serializable]
    public sealed class ComputationItemAuthorizationRequirement : IAuthorizationRequirement, IEquatable<ComputationItemAuthorizationRequirement>
    {
        public ComputationItemAuthorizationRequirement(ComputationItemOperation operationName)
        {
            this.operationName = operationName;
        }

        public ComputationItemOperation operationName { get; }

        public bool Equals(ComputationItemAuthorizationRequirement other) => other is not null && Equals(this.operationName, other.operationName);
        public override bool Equals(object obj) => this.Equals(obj as ComputationItemAuthorizationRequirement);
        public override int GetHashCode() => this.operationName?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// Creating a web space.
    /// </summary>
    [Serializable]
    public sealed class CreateWebSpaceAuthorizationRequirement : IAuthorizationRequirement, IEquatable<CreateWebSpaceAuthorizationRequirement>
    {
        public bool Equals(CreateWebSpaceAuthorizationRequirement other) => other is not null;
        public override bool Equals(object obj) => obj is CreateWebSpaceAuthorizationRequirement;
        public override int GetHashCode() => 0;
    }

    /// <summary>
    /// Creating a web task.
    /// </summary>
    [Serializable]
    public sealed class CreateWebTaskAuthorizationRequirement : IAuthorizationRequirement, IEquatable<CreateWebTaskAuthorizationRequirement>
    {
        public bool Equals(CreateWebTaskAuthorizationRequirement other) => other is not null;
        public override bool Equals(object obj) => obj is CreateWebTaskAuthorizationRequirement;
        public override int GetHashCode() => 0;
    }

    /// <summary>
    /// An operation on the API server of a space.
    /// </summary>
    [Serializable]
    public sealed class CustomApiServerAuthorizationRequirement : IAuthorizationRequirement, IEquatable<CustomApiServerAuthorizationRequirement>
    {
        public CustomApiServerAuthorizationRequirement(CustomApiServerOperationName operationName)
        {
            this.operationName = operationName;
        }

        public CustomApiServerOperationName operationName { get; }

        public bool Equals(CustomApiServerAuthorizationRequirement other) => other is not null && Equals(this.operationName, other.operationName);
        public override bool Equals(object obj) => this.Equals(obj as CustomApiServerAuthorizationRequirement);
        public override int GetHashCode() => this.operationName?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// Reading a dataset of a space.
    /// </summary>
    [Serializable]
    public sealed class DatasetAuthorizationRequirement : IAuthorizationRequirement, IEquatable<DatasetAuthorizationRequirement>
    {
        public DatasetAuthorizationRequirement(DatasetsOperationName operationName)
        {
            this.operationName = operationName;
        }

        public DatasetsOperationName operationName { get; }

        public bool Equals(DatasetAuthorizationRequirement other) => other is not null && Equals(this.operationName, other.operationName);
        public override bool Equals(object obj) => this.Equals(obj as DatasetAuthorizationRequirement);
        public override int GetHashCode() => this.operationName?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// Elevating the signed-in user to web administrator.
    /// </summary>
    [Serializable]
    public sealed class ElevateUserToWebAdminRequirement : IAuthorizationRequirement, IEquatable<ElevateUserToWebAdminRequirement>
    {
        public bool Equals(ElevateUserToWebAdminRequirement other) => other is not null;
        public override bool Equals(object obj) => obj is ElevateUserToWebAdminRequirement;
        public override int GetHashCode() => 0;
    }

    /// <summary>
    /// Picking a file or folder inside a space, in the given scope.
    /// </summary>
    [Serializable]
    public sealed class FilePickerInSpaceAuthorizationRequirement : IAuthorizationRequirement, IEquatable<FilePickerInSpaceAuthorizationRequirement>
    {
        public FilePickerInSpaceAuthorizationRequirement(string filePickerScope)
        {
            this.filePickerScope = filePickerScope;
        }

        public string filePickerScope { get; }

        public bool Equals(FilePickerInSpaceAuthorizationRequirement other) => other is not null && Equals(this.filePickerScope, other.filePickerScope);
        public override bool Equals(object obj) => this.Equals(obj as FilePickerInSpaceAuthorizationRequirement);
        public override int GetHashCode() => this.filePickerScope?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// Picking a file or folder outside any space, in the given scope.
    /// </summary>
    [Serializable]
    public sealed class FilePickerNoSpaceAuthorizationRequirement : IAuthorizationRequirement, IEquatable<FilePickerNoSpaceAuthorizationRequirement>
    {
        public FilePickerNoSpaceAuthorizationRequirement(string filePickerScope)
        {
            this.filePickerScope = filePickerScope;
        }

        public string filePickerScope { get; }

        public bool Equals(FilePickerNoSpaceAuthorizationRequirement other) => other is not null && Equals(this.filePickerScope, other.filePickerScope);
        public override bool Equals(object obj) => this.Equals(obj as FilePickerNoSpaceAuthorizationRequirement);
        public override int GetHashCode() => this.filePickerScope?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// An operation on the files of a space.
    /// </summary>
    [Serializable]
    public sealed class FilesAuthorizationRequirement : IAuthorizationRequirement, IEquatable<FilesAuthorizationRequirement>
    {
        public FilesAuthorizationRequirement(FilesOperationName operationName)
        {
            this.operationName = operationName;
        }

        public FilesOperationName operationName { get; }

        public bool Equals(FilesAuthorizationRequirement other) => other is not null && Equals(this.operationName, other.operationName);
        public override bool Equals(object obj) => this.Equals(obj as FilesAuthorizationRequirement);
        public override int GetHashCode() => this.operationName?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// An operation on the issues of a space.
    /// </summary>
    [Serializable]
    public sealed class IssueAuthorizationRequirement : IAuthorizationRequirement, IEquatable<IssueAuthorizationRequirement>
    {
        public IssueAuthorizationRequirement(IssuesOperationName operationName)
        {
            this.operationName = operationName;
        }

        public IssuesOperationName operationName { get; }

        public IssuesOperationName OperationName => operationName;

        public bool Equals(IssueAuthorizationRequirement other) => other is not null && Equals(this.operationName, other.operationName);
        public override bool Equals(object obj) => this.Equals(obj as IssueAuthorizationRequirement);
        public override int GetHashCode() => this.operationName?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// Viewing an entry of the actions journal.
    /// </summary>
    [Serializable]
    public sealed class JournalEntityViewAuthorizationRequirement : IAuthorizationRequirement, IEquatable<JournalEntityViewAuthorizationRequirement>
    {
        public bool Equals(JournalEntityViewAuthorizationRequirement other) => other is not null;
        public override bool Equals(object obj) => obj is JournalEntityViewAuthorizationRequirement;
        public override int GetHashCode() => 0;
    }

    /// <summary>
    /// Listing the web tasks no space holds.
    /// </summary>
    [Serializable]
    public sealed class ListAllOrphanWebTasksAuthorizationRequirement : IAuthorizationRequirement, IEquatable<ListAllOrphanWebTasksAuthorizationRequirement>
    {
        public bool Equals(ListAllOrphanWebTasksAuthorizationRequirement other) => other is not null;
        public override bool Equals(object obj) => obj is ListAllOrphanWebTasksAuthorizationRequirement;
        public override int GetHashCode() => 0;
    }

    /// <summary>
    /// Listing all web tasks.
    /// </summary>
    [Serializable]
    public sealed class ListAllWebTasksAuthorizationRequirement : IAuthorizationRequirement, IEquatable<ListAllWebTasksAuthorizationRequirement>
    {
        public bool Equals(ListAllWebTasksAuthorizationRequirement other) => other is not null;
        public override bool Equals(object obj) => obj is ListAllWebTasksAuthorizationRequirement;
        public override int GetHashCode() => 0;
    }

    /// <summary>
    /// An operation on a web task no space holds.
    /// </summary>
    [Serializable]
    public sealed class OrphanWebTaskManagementAuthorizationRequirement : IAuthorizationRequirement, IEquatable<OrphanWebTaskManagementAuthorizationRequirement>
    {
        public OrphanWebTaskManagementAuthorizationRequirement(OrphanWebTaskManagementOperationName operationName)
        {
            this.operationName = operationName;
        }

        public OrphanWebTaskManagementOperationName operationName { get; }

        public bool Equals(OrphanWebTaskManagementAuthorizationRequirement other) => other is not null && Equals(this.operationName, other.operationName);
        public override bool Equals(object obj) => this.Equals(obj as OrphanWebTaskManagementAuthorizationRequirement);
        public override int GetHashCode() => this.operationName?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// An operation on the querybooks of a space.
    /// </summary>
    [Serializable]
    public sealed class QuerybookAuthorizationRequirement : IAuthorizationRequirement, IEquatable<QuerybookAuthorizationRequirement>
    {
        public QuerybookAuthorizationRequirement(QuerybookOperationName operationName)
        {
            this.operationName = operationName;
        }

        public QuerybookOperationName operationName { get; }

        public bool Equals(QuerybookAuthorizationRequirement other) => other is not null && Equals(this.operationName, other.operationName);
        public override bool Equals(object obj) => this.Equals(obj as QuerybookAuthorizationRequirement);
        public override int GetHashCode() => this.operationName?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// Access to the remote locations of a space.
    /// </summary>
    [Serializable]
    public sealed class RemoteFilesAuthorizationRequirement : IAuthorizationRequirement, IEquatable<RemoteFilesAuthorizationRequirement>
    {
        public RemoteFilesAuthorizationRequirement(RemoteFilesOperationName operationName)
        {
            this.operationName = operationName;
        }

        public RemoteFilesOperationName operationName { get; }

        public bool Equals(RemoteFilesAuthorizationRequirement other) => other is not null && Equals(this.operationName, other.operationName);
        public override bool Equals(object obj) => this.Equals(obj as RemoteFilesAuthorizationRequirement);
        public override int GetHashCode() => this.operationName?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// An operation through the SFTP server of a space.
    /// </summary>
    [Serializable]
    public sealed class SftpServerAuthorizationRequirement : IAuthorizationRequirement, IEquatable<SftpServerAuthorizationRequirement>
    {
        public SftpServerAuthorizationRequirement(SftpServerOperationName operationName)
        {
            this.operationName = operationName;
        }

        public SftpServerOperationName operationName { get; }

        public bool Equals(SftpServerAuthorizationRequirement other) => other is not null && Equals(this.operationName, other.operationName);
        public override bool Equals(object obj) => this.Equals(obj as SftpServerAuthorizationRequirement);
        public override int GetHashCode() => this.operationName?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// An operation on a space.
    /// </summary>
    [Serializable]
    public sealed class SpaceAuthorizationRequirement : IAuthorizationRequirement, IEquatable<SpaceAuthorizationRequirement>
    {
        public SpaceAuthorizationRequirement(SpaceOperationName operationName)
        {
            this.operationName = operationName;
        }

        public SpaceOperationName operationName { get; }

        public bool Equals(SpaceAuthorizationRequirement other) => other is not null && Equals(this.operationName, other.operationName);
        public override bool Equals(object obj) => this.Equals(obj as SpaceAuthorizationRequirement);
        public override int GetHashCode() => this.operationName?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// An operation on the shared connectors of a space.
    /// </summary>
    [Serializable]
    public sealed class SpaceSharedConnectorAuthorizationRequirement : IAuthorizationRequirement, IEquatable<SpaceSharedConnectorAuthorizationRequirement>
    {
        public SpaceSharedConnectorAuthorizationRequirement(SharedConnectorOperationName operationName)
        {
            this.operationName = operationName;
        }

        public SharedConnectorOperationName operationName { get; }

        public bool Equals(SpaceSharedConnectorAuthorizationRequirement other) => other is not null && Equals(this.operationName, other.operationName);
        public override bool Equals(object obj) => this.Equals(obj as SpaceSharedConnectorAuthorizationRequirement);
        public override int GetHashCode() => this.operationName?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// An operation on the web connectors of a space.
    /// </summary>
    [Serializable]
    public sealed class SpaceWebConnectorsAuthorizationRequirement : IAuthorizationRequirement, IEquatable<SpaceWebConnectorsAuthorizationRequirement>
    {
        public SpaceWebConnectorsAuthorizationRequirement(SpaceWebConnectorsOperationName operationName)
        {
            this.operationName = operationName;
        }

        public SpaceWebConnectorsOperationName operationName { get; }

        public bool Equals(SpaceWebConnectorsAuthorizationRequirement other) => other is not null && Equals(this.operationName, other.operationName);
        public override bool Equals(object obj) => this.Equals(obj as SpaceWebConnectorsAuthorizationRequirement);
        public override int GetHashCode() => this.operationName?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// An operation on one task.
    /// </summary>
    [Serializable]
    public sealed class SpecificTaskAuthorizationRequirement : IAuthorizationRequirement, IEquatable<SpecificTaskAuthorizationRequirement>
    {
        public SpecificTaskAuthorizationRequirement(SpecificTaskActionName operationName)
        {
            this.operationName = operationName;
        }

        public SpecificTaskActionName operationName { get; }

        public bool Equals(SpecificTaskAuthorizationRequirement other) => other is not null && Equals(this.operationName, other.operationName);
        public override bool Equals(object obj) => this.Equals(obj as SpecificTaskAuthorizationRequirement);
        public override int GetHashCode() => this.operationName?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// Running one task.
    /// </summary>
    [Serializable]
    public sealed class SpecificTaskExecutionRequirement : IAuthorizationRequirement, IEquatable<SpecificTaskExecutionRequirement>
    {
        public SpecificTaskExecutionRequirement(SpecificTaskExecutionOption taskExecutionOption)
        {
            this.taskExecutionOption = taskExecutionOption;
        }

        public SpecificTaskExecutionOption taskExecutionOption { get; }

        public bool Equals(SpecificTaskExecutionRequirement other) => other is not null && Equals(this.taskExecutionOption, other.taskExecutionOption);
        public override bool Equals(object obj) => this.Equals(obj as SpecificTaskExecutionRequirement);
        public override int GetHashCode() => this.taskExecutionOption?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// An operation on the task groups of a space.
    /// </summary>
    [Serializable]
    public sealed class TaskGroupsAuthorizationRequirement : IAuthorizationRequirement, IEquatable<TaskGroupsAuthorizationRequirement>
    {
        public TaskGroupsAuthorizationRequirement(TaskGroupsOperationName operationName)
        {
            this.operationName = operationName;
        }

        public TaskGroupsOperationName operationName { get; }

        public bool Equals(TaskGroupsAuthorizationRequirement other) => other is not null && Equals(this.operationName, other.operationName);
        public override bool Equals(object obj) => this.Equals(obj as TaskGroupsAuthorizationRequirement);
        public override int GetHashCode() => this.operationName?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// An operation on the tasks of a space.
    /// </summary>
    [Serializable]
    public sealed class TasksAuthorizationRequirement : IAuthorizationRequirement, IEquatable<TasksAuthorizationRequirement>
    {
        public TasksAuthorizationRequirement(TaskOperationName operationName)
        {
            this.operationName = operationName;
        }

        public TaskOperationName operationName { get; }

        public bool Equals(TasksAuthorizationRequirement other) => other is not null && Equals(this.operationName, other.operationName);
        public override bool Equals(object obj) => this.Equals(obj as TasksAuthorizationRequirement);
        public override int GetHashCode() => this.operationName?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// A look-up in the user group directory.
    /// </summary>
    [Serializable]
    public sealed class UserGroupsDirectoryAuthorizationRequirement : IAuthorizationRequirement, IEquatable<UserGroupsDirectoryAuthorizationRequirement>
    {
        public UserGroupsDirectoryAuthorizationRequirement(UserGroupsDirectoryOperationName operationName)
        {
            this.operationName = operationName;
        }

        public UserGroupsDirectoryOperationName operationName { get; }

        public bool Equals(UserGroupsDirectoryAuthorizationRequirement other) => other is not null && Equals(this.operationName, other.operationName);
        public override bool Equals(object obj) => this.Equals(obj as UserGroupsDirectoryAuthorizationRequirement);
        public override int GetHashCode() => this.operationName?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// A look-up in the user directory.
    /// </summary>
    [Serializable]
    public sealed class UsersDirectoryAuthorizationRequirement : IAuthorizationRequirement, IEquatable<UsersDirectoryAuthorizationRequirement>
    {
        public UsersDirectoryAuthorizationRequirement(UsersDirectoryOperationName operationName)
        {
            this.operationName = operationName;
        }

        public UsersDirectoryOperationName operationName { get; }

        public bool Equals(UsersDirectoryAuthorizationRequirement other) => other is not null && Equals(this.operationName, other.operationName);
        public override bool Equals(object obj) => this.Equals(obj as UsersDirectoryAuthorizationRequirement);
        public override int GetHashCode() => this.operationName?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// Acting as elevated web administrator.
    /// </summary>
    [Serializable]
    public sealed class WebAdminElevationRequirement : IAuthorizationRequirement, IEquatable<WebAdminElevationRequirement>
    {
        public bool Equals(WebAdminElevationRequirement other) => other is not null;
        public override bool Equals(object obj) => obj is WebAdminElevationRequirement;
        public override int GetHashCode() => 0;
    }

    /// <summary>
    /// Viewing the web automation environment.
    /// </summary>
    [Serializable]
    public sealed class WebAutomationViewEnvironmentAuthorizationRequirement : IAuthorizationRequirement, IEquatable<WebAutomationViewEnvironmentAuthorizationRequirement>
    {
        public bool Equals(WebAutomationViewEnvironmentAuthorizationRequirement other) => other is not null;
        public override bool Equals(object obj) => obj is WebAutomationViewEnvironmentAuthorizationRequirement;
        public override int GetHashCode() => 0;
    }

    /// <summary>
    /// An operation on the web pages of a space.
    /// </summary>
    [Serializable]
    public sealed class WebPagesAuthorizationRequirement : IAuthorizationRequirement, IEquatable<WebPagesAuthorizationRequirement>
    {
        public WebPagesAuthorizationRequirement(WebPagesOperationName operationName)
        {
            this.operationName = operationName;
        }

        public WebPagesOperationName operationName { get; }

        public bool Equals(WebPagesAuthorizationRequirement other) => other is not null && Equals(this.operationName, other.operationName);
        public override bool Equals(object obj) => this.Equals(obj as WebPagesAuthorizationRequirement);
        public override int GetHashCode() => this.operationName?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// An operation on the access list of a web space.
    /// </summary>
    [Serializable]
    public sealed class WebSpaceAclAuthorizationRequirement : IAuthorizationRequirement, IEquatable<WebSpaceAclAuthorizationRequirement>
    {
        public WebSpaceAclAuthorizationRequirement(WebSpaceAclOperationName operationMame)
        {
            this.operationMame = operationMame;
        }

        public WebSpaceAclOperationName operationMame { get; }

        public bool Equals(WebSpaceAclAuthorizationRequirement other) => other is not null && Equals(this.operationMame, other.operationMame);
        public override bool Equals(object obj) => this.Equals(obj as WebSpaceAclAuthorizationRequirement);
        public override int GetHashCode() => this.operationMame?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// An operation on one entry of a web space access list.
    /// </summary>
    [Serializable]
    public sealed class WebSpaceAclItemAuthorizationRequirement : IAuthorizationRequirement, IEquatable<WebSpaceAclItemAuthorizationRequirement>
    {
        public WebSpaceAclItemAuthorizationRequirement(WebSpaceAclItemOperationName operationMame)
        {
            this.operationMame = operationMame;
        }

        public WebSpaceAclItemOperationName operationMame { get; }

        public bool Equals(WebSpaceAclItemAuthorizationRequirement other) => other is not null && Equals(this.operationMame, other.operationMame);
        public override bool Equals(object obj) => this.Equals(obj as WebSpaceAclItemAuthorizationRequirement);
        public override int GetHashCode() => this.operationMame?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// An operation on a web space.
    /// </summary>
    [Serializable]
    public sealed class WebSpaceManagementAuthorizationRequirement : IAuthorizationRequirement, IEquatable<WebSpaceManagementAuthorizationRequirement>
    {
        public WebSpaceManagementAuthorizationRequirement(WebSpaceManagementOperationName operationMame)
        {
            this.operationMame = operationMame;
        }

        public WebSpaceManagementOperationName operationMame { get; }

        public bool Equals(WebSpaceManagementAuthorizationRequirement other) => other is not null && Equals(this.operationMame, other.operationMame);
        public override bool Equals(object obj) => this.Equals(obj as WebSpaceManagementAuthorizationRequirement);
        public override int GetHashCode() => this.operationMame?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// An operation on the permitted domains of a web space.
    /// </summary>
    [Serializable]
    public sealed class WebSpacePermittedDomainAuthorizationRequirement : IAuthorizationRequirement, IEquatable<WebSpacePermittedDomainAuthorizationRequirement>
    {
        public WebSpacePermittedDomainAuthorizationRequirement(WebSpacePermittedDomainsOperationName operationMame)
        {
            this.operationMame = operationMame;
        }

        public WebSpacePermittedDomainsOperationName operationMame { get; }

        public bool Equals(WebSpacePermittedDomainAuthorizationRequirement other) => other is not null && Equals(this.operationMame, other.operationMame);
        public override bool Equals(object obj) => this.Equals(obj as WebSpacePermittedDomainAuthorizationRequirement);
        public override int GetHashCode() => this.operationMame?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// Previewing the public address of a web space.
    /// </summary>
    [Serializable]
    public sealed class WebSpacePreviewPublicUrlAuthorizationRequirement : IAuthorizationRequirement, IEquatable<WebSpacePreviewPublicUrlAuthorizationRequirement>
    {
        public bool Equals(WebSpacePreviewPublicUrlAuthorizationRequirement other) => other is not null;
        public override bool Equals(object obj) => obj is WebSpacePreviewPublicUrlAuthorizationRequirement;
        public override int GetHashCode() => 0;
    }

    /// <summary>
    /// An operation on a web task.
    /// </summary>
    [Serializable]
    public sealed class WebTaskManagementAuthorizationRequirement : IAuthorizationRequirement, IEquatable<WebTaskManagementAuthorizationRequirement>
    {
        public WebTaskManagementAuthorizationRequirement(WebTaskManagementOperationName operationName)
        {
            this.operationName = operationName;
        }

        public WebTaskManagementOperationName operationName { get; }

        public bool Equals(WebTaskManagementAuthorizationRequirement other) => other is not null && Equals(this.operationName, other.operationName);
        public override bool Equals(object obj) => this.Equals(obj as WebTaskManagementAuthorizationRequirement);
        public override int GetHashCode() => this.operationName?.GetHashCode() ?? 0;
    }

}
