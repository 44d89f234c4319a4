/*
 * Declares async role lookups within a scope: one role by id as an option, or all roles as an
 * array. Each can run inside an identity-management database scope, which is passed as an optional
 * argument.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.Interfaces;

public interface IRolesQueryService
{
    Task<FSharpOption<RoleEntity>> TryFindRoleAsync(RoleScope roleScope, RoleId roleId, [OptionalArgument] FSharpOption<IIdentityManagementDbScope> dbScope);

    Task<RoleEntity[]> GetAll(RoleScope roleScope, [OptionalArgument] FSharpOption<IIdentityManagementDbScope> dbScope);
}
