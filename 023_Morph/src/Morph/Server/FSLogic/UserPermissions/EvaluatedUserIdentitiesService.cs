/*
 * Keeps a lookup from UserId to EvaluatedUserIdentity, each one pairing a user identity with its
 * effective permissions, in a concurrent dictionary. build turns a set of user ids into identity
 * and permission pairs asynchronously through the UserIdentityBuild rule object. update wraps each
 * pair in an EvaluatedUserIdentity and registers it, and TryGet reads the dictionary back as an F#
 * option. The interface members forward to the class's own methods.
 */
using App.Connectors;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.FSLogic.Models.UserPermissions;
using Ply;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.UserPermissions;

[Serializable()]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public partial class EvaluatedUserIdentitiesService : IEvaluatedUserIdentitiesService
{
  /// <summary>
  /// Each pair is mapped by EvaluatedIdentityMapper and then passed to
  /// EvaluatedIdentityRegistration; the map is lazy, so Iterate pulls one item at a time, mapping
  /// and then registering it, and an empty array registers nothing.
  /// </summary>
  internal void update(Tuple<MorphUserIdentityBase, EffectivePermissions>[] values)
  {
    SeqModule.Iterate<EvaluatedUserIdentity>(new EvaluatedUserIdentitiesClosures.EvaluatedIdentityRegistration(this), SeqModule.Map<Tuple<MorphUserIdentityBase, EffectivePermissions>, EvaluatedUserIdentity>(new EvaluatedUserIdentitiesClosures.EvaluatedIdentityMapper(this), values));
  }

  /// <summary>
  /// Runs UserIdentityBuild for the given ids as a Task; the element type of its result array is
  /// exactly the one update takes.
  /// </summary>
  internal Task<Tuple<MorphUserIdentityBase, EffectivePermissions>[]> build(IEnumerable<UserId> userIds)
  {
    return TplPrimitives.runAsTask<Tuple<MorphUserIdentityBase, EffectivePermissions>[]>(new EvaluatedUserIdentitiesClosures.UserIdentityBuild(this, userIds));
  }

  /// <summary>
  /// Pairs an identity with its permissions without changing either of them.
  /// </summary>
  internal EvaluatedUserIdentity createEvaluatedUserIdentity(
    MorphUserIdentityBase userIdentity,
    EffectivePermissions effectivePermissions)
  {
    return new EvaluatedUserIdentity(userIdentity, effectivePermissions);
  }

  /// <summary>
  /// The members shown here do not read these factories, but the rule objects receive the whole
  /// service through this.
  /// </summary>
  internal IUserIdentityFactory userIdentityFactory;

  internal IEffectivePermissionsEvaluatorFactory effectivePermissionsEvaluatorFactory;

  /// <summary>
  /// The explicit interface members forward to the class's own public methods of the same name.
  /// </summary>
  Task IEvaluatedUserIdentitiesService.InitAsync()
  {
    EvaluatedUserIdentitiesService evaluatedUserIdentitiesService = this;
    return evaluatedUserIdentitiesService.InitAsync();
  }

  FSharpOption<EvaluatedUserIdentity> IEvaluatedUserIdentitiesService.TryGet(UserId userId)
  {
    EvaluatedUserIdentitiesService evaluatedUserIdentitiesService = this;
    return evaluatedUserIdentitiesService.TryGet(userId);
  }

  Task IEvaluatedUserIdentitiesService.RebuildSystemUsersAsync()
  {
    EvaluatedUserIdentitiesService evaluatedUserIdentitiesService = this;
    return evaluatedUserIdentitiesService.RebuildSystemUsersAsync();
  }

  public FSharpOption<EvaluatedUserIdentity> TryGet(UserId userId)
  {
    // ConcurrentDictionary lets lookups run while other threads add entries.
    ConcurrentDictionary<UserId, EvaluatedUserIdentity> dict = this.dict;
    EvaluatedUserIdentity obj;
    // A hit returns Some with the stored identity; a miss returns null, which is how FSharpOption
    // represents None, so callers test for None rather than catching an exception.
    return dict.TryGetValue(userId, out obj) ? FSharpOption<EvaluatedUserIdentity>.Some(obj) : null;
  }
}
