namespace Morph.Server.Dto.V1.IdentityManagement.UserPermissionsConfiguration;

public enum ServerWidePermissionDto
{
    ReadOnlyAccess,
    ServerAdminViaWeb
}
