using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.FSLogic.Authorization.DiscoveryEvaluator
{
  /// <summary>
  /// What the initiator may do with the web automation of a space, as the environment page is told it. The
  /// permissions follow the web automation authorization rules: a server web administrator holds them all in every
  /// space; managing the external users (the web space ACL) is the space role permission
  /// WebAutomationManageExternalUsers (SpacePermissionChecks); seeing, adding, editing, removing and syncing web
  /// tasks, and removing orphan web tasks, is WebAutomationViewAddEditDeleteWebTasks (WebTaskChecks).
  /// </summary>
  public abstract class WebAutomationPermissionsDiscoveryEvaluator
  {
    public static IEnumerable<WebAutomationEvaluatedPermission> Evaluate(InitiatorContext initiatorContext, IServerSpace serverSpace)
    {
      bool webAdmin = initiatorContext.effectivePermissions.EphemeralPermissions.IsServerWebAdmin;
      FSharpOption<SpaceEffectivePermissions> permissions = initiatorContext.effectivePermissions.TryGetForSpaceOption(serverSpace);

      if (webAdmin || (permissions != null && permissions.Value.effectivePermissions.Contains(SpaceRolePermission.WebAutomationManageExternalUsers)))
      {
        yield return WebAutomationEvaluatedPermission.ManageExternalUsers;
      }

      if (webAdmin || (permissions != null && permissions.Value.effectivePermissions.Contains(SpaceRolePermission.WebAutomationViewAddEditDeleteWebTasks)))
      {
        yield return WebAutomationEvaluatedPermission.WebTasksView;
        yield return WebAutomationEvaluatedPermission.WebTaskAdd;
        yield return WebAutomationEvaluatedPermission.WebTaskEdit;
        yield return WebAutomationEvaluatedPermission.WebTaskDelete;
        yield return WebAutomationEvaluatedPermission.WebTasksSync;
        yield return WebAutomationEvaluatedPermission.OrphanWebTaskRemove;
      }
    }
  }
}
