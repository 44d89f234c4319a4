/*
 * Lists permission dependencies. Each entry pairs one role permission with the permissions it
 * depends on.
 */
using Morph.Server.Dto.V1.IdentityManagement.RolePermissionsConfiguration;

namespace Morph.Server.Dto.V1.IdentityManagement.RolePermissionDependencies;

public sealed class RolePermissionDependenciesDto
{
    public RolePermissionDependencyDto[] SetDependencies { get; set; }
}

public sealed class RolePermissionDependencyDto
{
    public RolePermissionDto Permission { get; set; }
    public RolePermissionDto[] DependsOn { get; set; }
}
