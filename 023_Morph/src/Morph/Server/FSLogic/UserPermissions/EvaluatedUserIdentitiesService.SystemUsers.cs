using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.FSLogic.Models.UserPermissions;
using Ply;

namespace Morph.Server.FSLogic.UserPermissions;

/// <summary>
/// The identities of the system users (the anonymous user and the system user, the service users
/// the identity factory builds system identities for), each with its effective permissions, kept by
/// user id for the initiator contexts.
/// </summary>
public partial class EvaluatedUserIdentitiesService
{
  internal readonly ConcurrentDictionary<UserId, EvaluatedUserIdentity> dict = new ConcurrentDictionary<UserId, EvaluatedUserIdentity>();

  public EvaluatedUserIdentitiesService(IUserIdentityFactory userIdentityFactory, IEffectivePermissionsEvaluatorFactory effectivePermissionsEvaluatorFactory)
  {
    this.userIdentityFactory = userIdentityFactory;
    this.effectivePermissionsEvaluatorFactory = effectivePermissionsEvaluatorFactory;
  }

  public Task InitAsync() => this.RebuildSystemUsersAsync();

  public async Task RebuildSystemUsersAsync()
  {
    var values = await this.build(new[] { WellKnownUserId.Anonymous, WellKnownUserId.System }).ConfigureAwait(false);
    this.update(values);
  }

  /// <summary>
  /// Service users sign in through no provider, so their permissions are evaluated for every
  /// sign-in scope.
  /// </summary>
  internal async Task<Tuple<MorphUserIdentityBase, EffectivePermissions>[]> buildAsync(IEnumerable<UserId> userIds)
  {
    var result = new List<Tuple<MorphUserIdentityBase, EffectivePermissions>>();
    foreach (var userId in userIds)
    {
      var identityWithAccount = this.userIdentityFactory.CreateSystemIdentity(userId);
      var permissions = await this.effectivePermissionsEvaluatorFactory.Create()
        .EvaluateAsync(identityWithAccount.Item1, identityWithAccount.Item2, PredefinedSignInScope.Everything).ConfigureAwait(false);
      result.Add(Tuple.Create(identityWithAccount.Item1, permissions));
    }

    return result.ToArray();
  }
}

internal static class EvaluatedUserIdentitiesClosures
{
  [Serializable]
  internal sealed class EvaluatedIdentityRegistration : FSharpFunc<EvaluatedUserIdentity, Unit>
  {
    public EvaluatedUserIdentitiesService service;

    internal EvaluatedIdentityRegistration(EvaluatedUserIdentitiesService service)
    {
      this.service = service;
    }

    /// <summary>A later identity of the same user replaces the earlier one.</summary>
    public override Unit Invoke(EvaluatedUserIdentity evaluatedUserIdentity)
    {
      this.service.dict[evaluatedUserIdentity.userIdentity.UserId] = evaluatedUserIdentity;
      return null;
    }
  }

  [Serializable]
  internal sealed class EvaluatedIdentityMapper : FSharpFunc<Tuple<MorphUserIdentityBase, EffectivePermissions>, EvaluatedUserIdentity>
  {
    public EvaluatedUserIdentitiesService service;

    internal EvaluatedIdentityMapper(EvaluatedUserIdentitiesService service)
    {
      this.service = service;
    }

    public override EvaluatedUserIdentity Invoke(Tuple<MorphUserIdentityBase, EffectivePermissions> pair) =>
      this.service.createEvaluatedUserIdentity(pair.Item1, pair.Item2);
  }

  [Serializable]
  internal sealed class UserIdentityBuild : FSharpFunc<Unit, Ply<Tuple<MorphUserIdentityBase, EffectivePermissions>[]>>
  {
    public EvaluatedUserIdentitiesService service;
    public IEnumerable<UserId> userIds;

    internal UserIdentityBuild(EvaluatedUserIdentitiesService service, IEnumerable<UserId> userIds)
    {
      this.service = service;
      this.userIds = userIds;
    }

    public override Ply<Tuple<MorphUserIdentityBase, EffectivePermissions>[]> Invoke(Unit unitVar)
    {
      TaskAwaiter<Tuple<MorphUserIdentityBase, EffectivePermissions>[]> awaiter = this.service.buildAsync(this.userIds).GetAwaiter();
      if (awaiter.IsCompleted)
      {
        return new Ply<Tuple<MorphUserIdentityBase, EffectivePermissions>[]>(awaiter.GetResult());
      }

      return TplPrimitives.Binder<Tuple<MorphUserIdentityBase, EffectivePermissions>[]>.Await<TaskAwaiter<Tuple<MorphUserIdentityBase, EffectivePermissions>[]>, Tuple<MorphUserIdentityBase, EffectivePermissions>[]>(
        ref awaiter, new Awaited(awaiter));
    }

    [Serializable]
    internal sealed class Awaited : FSharpFunc<Unit, Ply<Tuple<MorphUserIdentityBase, EffectivePermissions>[]>>
    {
      public TaskAwaiter<Tuple<MorphUserIdentityBase, EffectivePermissions>[]> awaiter;

      internal Awaited(TaskAwaiter<Tuple<MorphUserIdentityBase, EffectivePermissions>[]> awaiter)
      {
        this.awaiter = awaiter;
      }

      public override Ply<Tuple<MorphUserIdentityBase, EffectivePermissions>[]> Invoke(Unit unitVar) =>
        new Ply<Tuple<MorphUserIdentityBase, EffectivePermissions>[]>(this.awaiter.GetResult());
    }
  }
}
