using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.FSLogic.Authorization.DiscoveryEvaluator
{
  /// <summary>
  /// What the initiator may do with the shared connectors of a space, as the client is told it (the shared
  /// connectors list hands these on as texts; the capsule projection reads the editor flags). The connector
  /// operations follow the space shared connectors authorization rule: listing needs the read permission, copying
  /// read and copy, creating, updating and deleting read and create-edit-delete; the three editor flags follow
  /// their own permissions, each granted also by create-edit-delete.
  /// </summary>
  public abstract class SharedConnectorsClientPermissionsDiscoveryEvaluator
  {
    public static IEnumerable<SharedConnectorsEvaluatedPermission> Evaluate(InitiatorContext initiatorContext, IServerSpace serverSpace)
    {
      FSharpOption<SpaceEffectivePermissions> permissions = initiatorContext.effectivePermissions.TryGetForSpaceOption(serverSpace);
      if (permissions == null)
      {
        yield break;
      }

      var granted = permissions.Value.effectivePermissions;
      if (!granted.Contains(SpaceRolePermission.RepositoryReadConnectors))
      {
        yield break;
      }

      yield return SharedConnectorsEvaluatedPermission.ListConnectors;
      if (granted.Contains(SpaceRolePermission.RepositoryCopyConnectors))
      {
        yield return SharedConnectorsEvaluatedPermission.CopyToClipboardConnector;
      }

      if (granted.Contains(SpaceRolePermission.RepositoryCreateEditDeleteConnectors))
      {
        yield return SharedConnectorsEvaluatedPermission.CreateConnector;
        yield return SharedConnectorsEvaluatedPermission.UpdateConnector;
        yield return SharedConnectorsEvaluatedPermission.DeleteConnector;
      }

      var flags = EvaluateEditorFlags(initiatorContext, serverSpace);
      if (flags.CanEditBase)
      {
        yield return SharedConnectorsEvaluatedPermission.ConfigureBaseSettings;
      }

      if (flags.CanAuthorizePerSpace)
      {
        yield return SharedConnectorsEvaluatedPermission.AuthorizePerSpace;
      }

      if (flags.CanAuthorizePerUser)
      {
        yield return SharedConnectorsEvaluatedPermission.AuthorizePerUser;
      }
    }

    public static SharedConnectorsEditorPermissionFlags EvaluateEditorFlags(InitiatorContext initiatorContext, IServerSpace serverSpace)
    {
      FSharpOption<SpaceEffectivePermissions> permissions = initiatorContext.effectivePermissions.TryGetForSpaceOption(serverSpace);
      if (permissions == null)
      {
        return new SharedConnectorsEditorPermissionFlags(false, false, false);
      }

      var granted = permissions.Value.effectivePermissions;
      bool all = granted.Contains(SpaceRolePermission.RepositoryCreateEditDeleteConnectors);
      return new SharedConnectorsEditorPermissionFlags(
        all || granted.Contains(SpaceRolePermission.RepositoryConfigureBaseSettings),
        all || granted.Contains(SpaceRolePermission.RepositoryAuthorizePerSpace),
        all || granted.Contains(SpaceRolePermission.RepositoryAuthorizePerUser));
    }
  }
}
