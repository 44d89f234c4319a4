using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Ply;
using Morph.Server.FSLogic.Authorization.DiscoveryEvaluator;
using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace App.Connectors
{
  /// <summary>
  /// The rule of the specific task handler: an operation on one task of a space is granted where the space
  /// shows the initiator the task permission it stands for (SpacePermissionRules.CanSeeTaskPermission: the tasks
  /// feature on, and the task grants of the initiator's roles in the space). The journal of a task is its log view;
  /// enabling or disabling a task and managing its triggers are modifications of the task. Like the other space
  /// rules it grants or abstains, and never denies.
  /// </summary>
  internal static class SpaceTaskRequirementRules
  {
    [Serializable]
    internal sealed class SpaceTaskAccessCheck : FSharpFunc<Unit, Ply<RequirementResult>>
    {
      public AuthorizationHandlerContext context;
      public SpecificTaskAuthorizationRequirement requirement;
      public SpaceTaskResource resource;

      [DebuggerNonUserCode]
      internal SpaceTaskAccessCheck(AuthorizationHandlerContext context, SpecificTaskAuthorizationRequirement requirement, SpaceTaskResource resource)
      {
        this.context = context;
        this.requirement = requirement;
        this.resource = resource;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar)
      {
        FSharpOption<SpaceEffectivePermissions> permissions = context.effectivePermissions.TryGetForSpaceOption(resource.serverSpace);
        if (permissions != null && SpacePermissionRules.CanSeeTaskPermission(null, resource.serverSpace, ToSpacePermission(requirement.operationName), permissions.Value))
        {
          return new Ply<RequirementResult>(RequirementResult.Authorize);
        }

        return new Ply<RequirementResult>(RequirementResult.NotApplicable);
      }

      private static SpacePermission ToSpacePermission(SpecificTaskActionName operationName)
      {
        switch (operationName.Tag)
        {
          case SpecificTaskActionName.Tags.TaskCreate:
            return SpacePermission.TaskCreate;
          case SpecificTaskActionName.Tags.TaskJournalView:
            return SpacePermission.TaskLogView;
          case SpecificTaskActionName.Tags.TaskDocumentation:
            return SpacePermission.TaskDocumentation;
          case SpecificTaskActionName.Tags.TaskChangeProjectFile:
            return SpacePermission.TaskChangeProjectFile;
          case SpecificTaskActionName.Tags.TaskDeletion:
            return SpacePermission.TaskDeletion;
          default:
            return SpacePermission.TaskModify;
        }
      }
    }
  }
}
