using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.FSLogic.Models.Users;
using Morph.Server.FSLogic.Models.UsersManagementModels;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// Service that allows to query users data. Requires identities management db scope.
    /// </summary>
    public interface IUsersQueryService
{
  /// <summary>
  /// Returns all users
  /// </summary>
  Task<IDictionary<UserId, UserAccountEntity>> GetAllUsers();

  /// <summary>
  /// Returns user by id. 
  /// </summary>
  Task<FSharpOption<UserAccountEntity>> TryFindUserAsync(UserId userId);

  /// <summary>
  /// Returns user by id. 
  /// </summary>
  Task<FSharpOption<UserAccountEntity>> TryResolveUserAsync(ResolvableUser user);

  /// <summary>
  /// Tries to find a user by its id
  /// </summary>
  Task<FSharpOption<UserAccountEntity>> TryFindUserAsync(UserId userId, IIdentityManagementDbScope dbScope);

  /// <summary>
  /// Tries to load a user aggregated root by user id.
  /// </summary>
  Task<FSharpOption<UserAggregatedRoot>> TryFindAggregatedUser(UserId userId);

  /// <summary>
  /// Tries to load a user aggregated root by user name.
  /// </summary>
  Task<FSharpOption<UserAggregatedRoot>> TryFindAggregatedUser(UserName userName);

  /// <summary>
  /// Tries to load a user aggregated root by user id.
  /// </summary>
  Task<FSharpOption<UserAggregatedRoot>> TryFindAggregatedUser(UserId userId, IIdentityManagementDbScope scope);

  /// <summary>
  /// The aggregates of the users named, by id; ids with no account are left out.
  /// </summary>
  Task<System.Collections.Generic.Dictionary<UserId, UserAggregatedRoot>> FindManyAggregatedUsers(UserId[] userIds);
}
}
