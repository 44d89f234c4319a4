/*
 * Declares role storage. Roles can be looked up by id, by ids, as a scope's default, or by kind,
 * and can be added, updated, deleted one at a time, or deleted for a whole scope.
 */
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;

namespace Morph.Server.FSLogic.Interfaces;

public interface IRolesRepository
{
    FSharpOption<RoleEntity> GetById(RoleScope roleScope, RoleId id);
    RoleEntity[] GetByIds(RoleScope roleScope, IEnumerable<RoleId> ids);
    /// <summary>
    /// Returns an option, because a scope may have no default role.
    /// </summary>
    FSharpOption<RoleEntity> GetDefaultRole(RoleScope roleScope);

    /// <summary>
    /// The NonScoped reads take no RoleScope argument, unlike the other lookups.
    /// </summary>
    RoleEntity[] GetNonScopedByIds(IEnumerable<RoleId> roleIds);

    RoleEntity[] GetNonScopedByRoleKind(IEnumerable<RoleKind> roleKinds);
    RoleEntity[] GetAllByRoleScope(RoleScope roleScope);

    RoleEntity AddRole(AddRoleDbCommand command);

    /// <summary>
    /// Delete returns an option of RoleEntity, so callers must handle None.
    /// </summary>
    FSharpOption<RoleEntity> Delete(RoleScope roleScope, RoleId id);

    int DeleteAll(RoleScope roleScope);

    RoleEntity Update(UpdateRoleDbCommand request);
}
