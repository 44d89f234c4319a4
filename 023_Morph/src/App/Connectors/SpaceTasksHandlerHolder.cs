using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.FSharp.Core;
using Ply;
using Morph.Server.FSLogic.Authorization.DiscoveryEvaluator;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace App.Connectors
{
  /// <summary>
  /// The rule of the space tasks handler: listing the tasks of a space and running them both need the
  /// permission to see and run tasks there (SpaceRolePermission.TasksSeeAndRun). Like the other space
  /// rules it grants or abstains, and never denies. The rule of the task groups handler stands beside it.
  /// </summary>
  internal static class SpaceTasksHandlerHolder
  {
    [Serializable]
    internal sealed class SpaceTasksRequirementRun : FSharpFunc<Unit, Ply<RequirementResult>>
    {
      public AuthorizationHandlerContext context;
      public TasksAuthorizationRequirement requirement;
      public SpaceResource resource;

      [DebuggerNonUserCode]
      internal SpaceTasksRequirementRun(AuthorizationHandlerContext context, TasksAuthorizationRequirement requirement, SpaceResource resource)
      {
        this.context = context;
        this.requirement = requirement;
        this.resource = resource;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar)
      {
        FSharpOption<SpaceEffectivePermissions> permissions = context.effectivePermissions.TryGetForSpaceOption(resource.serverSpace);
        if (permissions != null
            && (requirement.operationName.IsTasksList || requirement.operationName.IsTasksRun)
            && permissions.Value.effectivePermissions.Contains(SpaceRolePermission.TasksSeeAndRun))
        {
          return new Ply<RequirementResult>(RequirementResult.Authorize);
        }

        return new Ply<RequirementResult>(RequirementResult.NotApplicable);
      }
    }

    /// <summary>
    /// The rule of the task groups handler: the groups are listed with the tasks (the permission the space shows
    /// for listing tasks), and managing them (ordering, renaming, deleting) changes the groups of the tasks (that
    /// for modifying a task), as SpacePermissionRules.CanSeeTaskPermission grants them.
    /// </summary>
    [Serializable]
    internal sealed class SpaceTaskGroupsRequirementRun : FSharpFunc<Unit, Ply<RequirementResult>>
    {
      public AuthorizationHandlerContext context;
      public TaskGroupsAuthorizationRequirement requirement;
      public SpaceResource resource;

      [DebuggerNonUserCode]
      internal SpaceTaskGroupsRequirementRun(AuthorizationHandlerContext context, TaskGroupsAuthorizationRequirement requirement, SpaceResource resource)
      {
        this.context = context;
        this.requirement = requirement;
        this.resource = resource;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar)
      {
        FSharpOption<SpaceEffectivePermissions> permissions = context.effectivePermissions.TryGetForSpaceOption(resource.serverSpace);
        var permission = requirement.operationName.IsTaskGroupsList ? SpacePermission.TasksList : SpacePermission.TaskModify;
        if (permissions != null && SpacePermissionRules.CanSeeTaskPermission(null, resource.serverSpace, permission, permissions.Value))
        {
          return new Ply<RequirementResult>(RequirementResult.Authorize);
        }

        return new Ply<RequirementResult>(RequirementResult.NotApplicable);
      }
    }
  }
}
