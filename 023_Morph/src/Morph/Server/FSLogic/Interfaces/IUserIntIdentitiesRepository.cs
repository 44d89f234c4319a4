using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// User identities repository. When saving a new user the record should always exist in this repository.
    /// </summary>
    public interface IUserIntIdentitiesRepository
{
  /// <summary>
  /// Save a user identity to the repository
  /// </summary>
  Morph.Server.FSLogic.Models.IdentitiesEntities.IntIdentityEntity SetUserIntIdentity(Morph.Server.FSLogic.Models.UsersRepositoryDbRequests.SetUserIntIdentityDbRequest request);

  /// <summary>
  /// Deletes a user identity from the repository
  /// </summary>
  FSharpOption<Morph.Server.FSLogic.Models.IdentitiesEntities.IntIdentityEntity> DeleteUserIntIdentity(Morph.Server.FSLogic.Models.UsersRepositoryDbRequests.DeleteUserIntIdentityDbRequest request);

  /// <summary>
  /// Gets a user identity for the user
  /// </summary>
  FSharpOption<Morph.Server.FSLogic.Models.IdentitiesEntities.IntIdentityEntity> GetUserIntIdentity(Morph.Server.FSLogic.Models.UserId userId);

  /// <summary>
  /// Gets user identities for the set of users
  /// </summary>
  Morph.Server.FSLogic.Models.IdentitiesEntities.IntIdentityEntity[] GetUsersIntIdentity(Morph.Server.FSLogic.Models.UserId[] userIds);

  /// <summary>
  /// Update sign-ins counters
  /// </summary>
  void UpdateSigninCounters(Morph.Server.FSLogic.Models.UsersRepositoryDbRequests.UpdateSigninCountersDbRequest request);
}
}
