using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// Service that creates user identities. User identity - is an object with which all interactions with Morph happen,
    /// it holds all authentication and user permissions for an operation.
    /// Every operation in Morph requires user identity object. 
    /// </summary>
    public interface IUserIdentityFactory
{
  /// <summary>
  /// Creates a system identity, that can perform anything
  /// </summary>
  Tuple<Morph.Server.FSLogic.Models.UserIdentities.MorphUserIdentityBase, Morph.Server.FSLogic.Models.IdentitiesEntities.UserAccountEntity> CreateSystemIdentity(Morph.Server.FSLogic.Models.UserId userId);

  /// <summary>
  /// Creates a legacy identity, that can perform anything with the passed space
  /// </summary>
  Tuple<Morph.Server.FSLogic.Models.UserIdentities.MorphUserIdentityBase, Morph.Server.FSLogic.Models.IdentitiesEntities.UserAccountEntity> CreateLegacyIdentity(Morph.Server.FSLogic.Models.IServerSpace space);

  /// <summary>
  /// A practical identity to interact with the system. 
  /// </summary>
  Morph.Server.FSLogic.Models.UserIdentities.MorphUserIdentityBase CreateRealIdentity(Morph.Server.FSLogic.Models.IdentitiesEntities.UserAccountEntity userAccount, Morph.Server.FSLogic.Models.IdPType idPType, FSharpOption<Morph.Server.FSLogic.Models.UserLoginId> userLoginId, Morph.Server.FSLogic.Models.IdPId idPId, Morph.Server.FSLogic.Models.UserGroupId[] userGroups);

  /// <summary>
  /// Recreates a user identity from the existing one by copying the type it is, the user login and provided user account.
  /// If identity is non-real, then will result in the exact copy of the identity.
  /// </summary>
  Morph.Server.FSLogic.Models.UserIdentities.MorphUserIdentityBase RecreateFromAccountWithIdentity(Morph.Server.FSLogic.Models.UserIdentities.MorphUserIdentityBase identity, Morph.Server.FSLogic.Models.IdentitiesEntities.UserAccountEntity userAccount);
}
}
