namespace Morph.Server.Dto.V1.IdentityManagement.RolePermissionsConfiguration;

public enum RolePermissionDto
{
    ApplicationLaunchEditLauncherLinksPermission,
    ApplicationLaunchExecuteTasksPermission,
    ApplicationLaunchManageTaskTemplatesPermission,
    DataIntegrationTaskTemplatesViewPermission,
    DataIntegrationExecutedTasksPermission,
    DataIntegrationExecutedTasksCancelTasksCommandsPermission,
    DataIntegrationExecutedTasksAssignWorkersCommandsPermission,
    SchedulingViewAutomationConfigurationPermission,
    SchedulingManageAutomationConfigurationPermission,
    ApplicationLaunchManageTaskTemplateConfigurationPermission,
    DataIntegrationWorkerInstallationPermission,
    DataIntegrationWorkersPermission,
    DataIntegrationWorkersCreateGroupsPermission,
    DataIntegrationWorkersRenameGroupsPermission,
    DataIntegrationWorkersRemoveAgentsFromGroupPermission,
    DataIntegrationWorkersAssignAgentsToGroupPermission,
    IdentityManagementRolesViewPermission,
    IdentityManagementRolesManagePermission,
    IdentityManagementRolesAssignRolesPermission,
    IdentityManagementUsersViewPermission,
    IdentityManagementUsersManagePermission,
    IdentityManagementUsersManageAdvancedAuthenticationSchemesPermission,
    IdentityManagementUserGroupsViewPermission,
    IdentityManagementUserGroupsManagePermission,
    ConfigurationViewPermission,
    ConfigurationAdvancedSettingsPermission,
    ConfigurationManagePermission,
    ConfigurationManageAdvancedSettingsPermission,
    ConfigurationManageCatalogsPermission
}
