using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// User groups repository
    /// </summary>
    public interface IUserGroupsRepository
{
  /// <summary>
  /// Get a group definition by id
  /// </summary>
  FSharpOption<Morph.Server.FSLogic.Models.IdentitiesEntities.UserGroupEntity> GetById(Morph.Server.FSLogic.Models.UserGroupId id);

  /// <summary>
  /// Get a group definitions by id
  /// </summary>
  Morph.Server.FSLogic.Models.IdentitiesEntities.UserGroupEntity[] GetByIds(IEnumerable<Morph.Server.FSLogic.Models.UserGroupId> ids);

  /// <summary>
  /// Get a group definition by object id
  /// </summary>
  FSharpOption<Morph.Server.FSLogic.Models.IdentitiesEntities.UserGroupEntity> GetByObjectId(Morph.Server.FSLogic.Models.IdPId idPId, Morph.Server.FSLogic.Models.StrictIdPObjectId groupObjectId);

  /// <summary>
  /// Get a group definitions by object ids
  /// </summary>
  Morph.Server.FSLogic.Models.IdentitiesEntities.UserGroupEntity[] GetByObjectIds(Morph.Server.FSLogic.Models.IdPId idPId, Morph.Server.FSLogic.Models.StrictIdPObjectId[] groupObjectId);

  /// <summary>
  /// Retrieves external user groups
  /// </summary>
  Tuple<Morph.Server.FSLogic.Models.IdentitiesEntities.UserGroupEntity[], bool> GetManyByIdPId(Morph.Server.FSLogic.Models.IdPId idPId, Morph.Server.FSLogic.Models.OrderedSkipTakePaging<Morph.Server.FSLogic.Models.UsersRepositoryDbRequests.UserGroupsDashboardOrderBy> paging);

  /// <summary>
  /// Gets all groups of for external user identity
  /// </summary>
  Morph.Server.FSLogic.Models.IdentitiesEntities.UserGroupEntity[] GetAllByIdP(Morph.Server.FSLogic.Models.IdPId idPId);

  /// <summary>
  /// Add external user group
  /// </summary>
  Morph.Server.FSLogic.Models.IdentitiesEntities.UserGroupEntity AddExtUserGroup(Morph.Server.FSLogic.Models.UsersRepositoryDbRequests.AddExtUserGroupDbRequest request);

  /// <summary>
  /// Deletes external user group by id 
  /// </summary>
  FSharpOption<Morph.Server.FSLogic.Models.IdentitiesEntities.UserGroupEntity> DeleteUserGroup(Morph.Server.FSLogic.Models.UserGroupId id);

  /// <summary>
  /// Update external user group
  /// </summary>
  Morph.Server.FSLogic.Models.IdentitiesEntities.UserGroupEntity UpdateGroup(Morph.Server.FSLogic.Models.UsersRepositoryDbRequests.UpdateUserGroupDbRequest request);

  /// <summary>
  /// Returns metrics
  /// </summary>
  Morph.Server.FSLogic.Models.IdentitiesEntities.GroupsMetrics GetMetrics();
}
}
