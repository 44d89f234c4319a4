/*
 * Looks up the initiator's effective permissions for one space and turns them into
 * connector-editing flags or a web automation permission. Each method starts from
 * TryGetForSpaceOption, where a null F# option (None) means the initiator has no permissions in
 * that space. In that case the result is an empty sequence or all-false flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.FSLogic.Authorization.DiscoveryEvaluator
{
  /// <summary>
  /// The purpose of this module is to centralize all the logic around operations that require specific permissions.
  /// </summary>
  [Serializable]
  [AbstractClass]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public abstract class SharedConnectorsClientPermissionsDiscoveryEvaluator
  {
    /// <summary>
    /// Because this is an iterator, the lookup runs only when the result is enumerated. It yields
    /// one item or none.
    /// </summary>
    public static IEnumerable<SharedConnectorsEvaluatedPermission> Evaluate(InitiatorContext initiatorContext, IServerSpace serverSpace)
    {
      FSharpOption<SpaceEffectivePermissions> fSharpOption = initiatorContext.effectivePermissions.TryGetForSpaceOption(serverSpace);
      if (fSharpOption != null)
      {
        SpaceEffectivePermissions value = fSharpOption.Value;
        // The create/edit/delete connectors permission implies all three finer flags. For example,
        // a role holding only that permission yields true, true, true.
        bool flag = value.effectivePermissions.Contains(SpaceRolePermission.RepositoryCreateEditDeleteConnectors);
        bool flag1 = (flag ? true : value.effectivePermissions.Contains(SpaceRolePermission.RepositoryConfigureBaseSettings));
        bool flag2 = (flag ? true : value.effectivePermissions.Contains(SpaceRolePermission.RepositoryAuthorizePerSpace));
        // The three flags are base settings, per-space authorization and per-user authorization,
        // in that order.
        yield return new SharedConnectorsEvaluatedPermission(value, flag1, flag2, (flag ? true : value.effectivePermissions.Contains(SpaceRolePermission.RepositoryAuthorizePerUser)));
      }
    }

    /// <summary>
    /// Derives the same three flags as Evaluate, but returns them directly without the permissions
    /// value or a sequence.
    /// </summary>
    public static SharedConnectorsEditorPermissionFlags EvaluateEditorFlags(InitiatorContext initiatorContext, IServerSpace serverSpace)
    {
      FSharpOption<SpaceEffectivePermissions> fSharpOption = initiatorContext.effectivePermissions.TryGetForSpaceOption(serverSpace);
      if (fSharpOption != null)
      {
        SpaceEffectivePermissions value = fSharpOption.Value;
        bool flag = value.effectivePermissions.Contains(SpaceRolePermission.RepositoryCreateEditDeleteConnectors);
        return new SharedConnectorsEditorPermissionFlags((flag ? true : value.effectivePermissions.Contains(SpaceRolePermission.RepositoryConfigureBaseSettings)), (flag ? true : value.effectivePermissions.Contains(SpaceRolePermission.RepositoryAuthorizePerSpace)), (flag ? true : value.effectivePermissions.Contains(SpaceRolePermission.RepositoryAuthorizePerUser)));
      }
      else
      {
        // No permissions entry for the space means nothing is granted.
        return new SharedConnectorsEditorPermissionFlags(false, false, false);
      }
    }
  }

  [Serializable]
  [AbstractClass]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public abstract class WebAutomationPermissionsDiscoveryEvaluator
  {
    /// <summary>
    /// Yields the space's permissions unchanged, or nothing when the space has no entry.
    /// </summary>
    public static IEnumerable<WebAutomationEvaluatedPermission> Evaluate(InitiatorContext initiatorContext, IServerSpace serverSpace)
    {
      FSharpOption<SpaceEffectivePermissions> fSharpOption = initiatorContext.effectivePermissions.TryGetForSpaceOption(serverSpace);
      if (fSharpOption != null)
      {
        yield return new WebAutomationEvaluatedPermission(fSharpOption.Value);
      }
    }
  }
}
