using System.Runtime.CompilerServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// User logins repository
    /// </summary>
    public interface IUserLoginsRepository
{
  /// <summary>
  /// Returns a set of user logins for the specified <see cref="T:Morph.Server.FSLogic.Models.IdentitiesEntities.UserAccountEntity"/>
  /// </summary>
  Morph.Server.FSLogic.Models.IdentitiesEntities.UserLoginEntity[] GetUserLogins(Morph.Server.FSLogic.Models.UserId userId);

  /// <summary>
  /// Returns a set of user logins for the specified <see cref="T:Morph.Server.FSLogic.Models.IdentitiesEntities.UserAccountEntity"/>
  /// </summary>
  Morph.Server.FSLogic.Models.IdentitiesEntities.UserLoginEntity[] GetUsersLogins(Morph.Server.FSLogic.Models.UserId[] userIds);

  /// <summary>
  /// Adds user login
  /// </summary>
  Morph.Server.FSLogic.Models.IdentitiesEntities.UserLoginEntity AddUserLogin(Morph.Server.FSLogic.Models.UsersRepositoryDbRequests.AddUserLoginDbRequest request);

  /// <summary>
  /// Upgrades a non-strict login to the strict one
  /// </summary>
  Morph.Server.FSLogic.Models.IdentitiesEntities.UserLoginEntity UpgradeToStrictLogin(Morph.Server.FSLogic.Models.UsersRepositoryDbRequests.UpgradeUserLoginToStrictDbCommand dbCommand);

  /// <summary>
  /// Deletes a user login
  /// </summary>
  FSharpOption<Morph.Server.FSLogic.Models.IdentitiesEntities.UserLoginEntity> DeleteUserLogin(Morph.Server.FSLogic.Models.UsersRepositoryDbRequests.DeleteUserLoginDbRequest request);

  /// <summary>
  /// Updates user login
  /// </summary>
  Morph.Server.FSLogic.Models.IdentitiesEntities.UserLoginEntity UpdateLastSignIn(Morph.Server.FSLogic.Models.UsersRepositoryDbRequests.UpdateUserLoginLastSignInDbRequest request);

  /// <summary>
  /// Deletes all user logins
  /// </summary>
  int DeleteAllUserLogins(Morph.Server.FSLogic.Models.UserId userId);

  /// <summary>
  /// Query user logins
  /// </summary>
  Morph.Server.FSLogic.Models.IdentitiesEntities.UserLoginEntity[] QueryUserLogins(Morph.Server.FSLogic.Models.UsersRepositoryDbRequests.QueryUserLoginsDbRequest request);

  /// <summary>
  /// Returns all user logins for the specified id p id
  /// </summary>
  Morph.Server.FSLogic.Models.IdentitiesEntities.UserLoginEntity[] QueryUserLoginsByIdP(Morph.Server.FSLogic.Models.IdPId idPId);
}
}
