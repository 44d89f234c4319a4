/*
 * Builds a fixed, in-memory set of three service accounts (anonymous, system and space-password)
 * once in the constructor, then answers lookups over them. Two views of the same entity instances
 * are kept: the array keeps declaration order and feeds the reserved-name list, and the
 * dictionary, filled from that array, serves id lookups. GetAsDict hands out the dictionary itself
 * rather than a copy. Anything written into it through IDictionary therefore shows up in
 * TryGetUser too, but not in GetReservedUserNames.
 */
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserPermissions;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;

namespace Morph.Server.FSLogic.IdentityManagement
{
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public class ServiceUsersCollection : IServiceUsersCollection
  {
    internal UserAccountEntity[] serviceUsers;
    internal IDictionary<UserId, UserAccountEntity> dict;

    /// <summary>
    /// The service accounts every server has (WellKnownUserId): the anonymous user, the system user
    /// and the one account of the password-protected spaces; held in memory, active, with no
    /// identity provider and no server-wide permission of their own.
    /// </summary>
    public ServiceUsersCollection()
    {
      // The order of this array is the order of the names that GetReservedUserNames returns.
      this.serviceUsers = new[]
      {
        ServiceUser(WellKnownUserId.Anonymous, "anonymous", UserKind.Anonymous),
        ServiceUser(WellKnownUserId.System, "system", UserKind.System),
        ServiceUser(WellKnownUserId.SpacePwdLegacy, "space-password", UserKind.PwdSpaceLegacy),
      };
      this.dict = new Dictionary<UserId, UserAccountEntity>();
      // Dictionary.Add throws ArgumentException on a repeated key, so two entries sharing a
      // WellKnownUserId would make the constructor fail.
      foreach (var user in this.serviceUsers)
        this.dict.Add(user.UserId, user);
    }

    /// <summary>
    /// Each call creates its own entity with a fresh DocumentVersion and the minimum DateTime. The
    /// three accounts therefore differ only in id, name and kind.
    /// </summary>
    private static UserAccountEntity ServiceUser(UserId userId, string userName, UserKind userKind) =>
      new UserAccountEntity(userId, null, null, UserName.FromString(userName), UserAccountValidatableState.NewVerified(UserAccountState.Active), null,
        DateTime.MinValue, DocumentVersion.GenerateNew(), Array.Empty<IdPId>(), UserPermissionConfiguration.Empty(), null, userKind);

    public IDictionary<UserId, UserAccountEntity> GetAsDict() => this.dict;

    public string[] GetReservedUserNames()
    {
      UserAccountEntity[] array = this.serviceUsers;
      if (array == null)
        throw new ArgumentNullException(nameof (array));
      // There is one slot per service user, in array order, so three accounts give a three-element
      // array of normalized names.
      string[] reservedUserNames = new string[array.Length];
      for (int index = 0; index < reservedUserNames.Length; ++index)
        reservedUserNames[index] = array[index].UserName.NormalizedValue;
      return reservedUserNames;
    }

    public FSharpOption<UserAccountEntity> TryGetUser(UserId userId)
    {
      UserAccountEntity userAccountEntity;
      // A miss returns null, which FSharp.Core uses to represent None for an option.
      return this.dict.TryGetValue(userId, out userAccountEntity) ? FSharpOption<UserAccountEntity>.Some(userAccountEntity) : null;
    }

    /// <summary>
    /// The explicit interface members forward to the public ones, so both routes read the same
    /// fields.
    /// </summary>
    FSharpOption<UserAccountEntity> IServiceUsersCollection.TryGetUser(UserId userId) => this.TryGetUser(userId);

    string[] IServiceUsersCollection.GetReservedUserNames() => this.GetReservedUserNames();

    IDictionary<UserId, UserAccountEntity> IServiceUsersCollection.GetAsDict() => this.dict;
  }
}
