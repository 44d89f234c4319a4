/*
 * Flattens a permission dependency map into a DTO where each key permission appears with the
 * permissions it depends on, both sides translated through RolePermissionsDtoBuilder.ToDto.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Morph.Server.Dto.V1.IdentityManagement.RolePermissionDependencies;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.Roles;

namespace Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.RolePermissionDependencies
{
    public static class RolePermissionDependenciesDtoBuilder
    {
        public static RolePermissionDependenciesDto ToDto(
            ReadOnlyDictionary<SpaceRolePermission, SpaceRolePermission[]> dependencyTree)
        {
            if (dependencyTree == null)
            {
                throw new ArgumentNullException(nameof(dependencyTree));
            }

            // One entry per dictionary key, in the dictionary's enumeration order; a key with an
            // empty array yields an empty DependsOn, and any permission missing from the shared
            // mapping throws and aborts the result.
            return new RolePermissionDependenciesDto()
            {
                SetDependencies = dependencyTree.Select(x => new RolePermissionDependencyDto()
                {
                    Permission = RolePermissionsDtoBuilder.ToDto(x.Key),
                    DependsOn = x.Value.Select(RolePermissionsDtoBuilder.ToDto).ToArray()
                }).ToArray(),
            };
        }
    }
}
