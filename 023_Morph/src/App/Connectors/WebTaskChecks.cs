using System;
using Microsoft.FSharp.Core;
using Ply;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace App.Connectors {
  /// <summary>
  /// The web task rules (PermissionModels.Pending.cs handlers). Seeing, adding, editing and removing
  /// web tasks is the one space role permission WebAutomationViewAddEditDeleteWebTasks; a web
  /// administrator (IsServerWebAdmin) holds it in every space, as for the web space checks beside these
  /// (SpacePermissionChecks). An orphan web task (a gateway task whose server task is gone) is
  /// listed and removed under the same permission of its space. Otherwise the check passes on.
  /// </summary>
  internal static class WebTaskChecks {
    internal static Ply<RequirementResult> Decide(AuthorizationHandlerContext context, IServerSpaceLight space) {
      var a = context.effectivePermissions.EphemeralPermissions.IsServerWebAdmin;
      if (!a) {
        var b = context.effectivePermissions.TryGetForSpaceOption(space);
        a = b != null && b.Value.effectivePermissions.Contains(SpaceRolePermission.WebAutomationViewAddEditDeleteWebTasks);
      }

      return new Ply<RequirementResult>(a ? RequirementResult.Authorize : RequirementResult.NotApplicable);
    }

    [Serializable()]
    internal sealed class ListAllWebTasksCheck : FSharpFunc<Unit, Ply<RequirementResult>> {
      public AuthorizationHandlerContext context;
      public WebSpaceResource resource;

      internal ListAllWebTasksCheck(AuthorizationHandlerContext context, WebSpaceResource resource) {
        this.context = context;
        this.resource = resource;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar) => Decide(context, resource.serverSpace);
    }

    [Serializable()]
    internal sealed class ListAllOrphanWebTasksCheck : FSharpFunc<Unit, Ply<RequirementResult>> {
      public AuthorizationHandlerContext context;
      public WebSpaceResource resource;

      internal ListAllOrphanWebTasksCheck(AuthorizationHandlerContext context, WebSpaceResource resource) {
        this.context = context;
        this.resource = resource;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar) => Decide(context, resource.serverSpace);
    }

    [Serializable()]
    internal sealed class CreateWebTaskCheck : FSharpFunc<Unit, Ply<RequirementResult>> {
      public AuthorizationHandlerContext context;
      public WebSpaceResource resource;

      internal CreateWebTaskCheck(AuthorizationHandlerContext context, WebSpaceResource resource) {
        this.context = context;
        this.resource = resource;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar) => Decide(context, resource.serverSpace);
    }

    /// <summary>
    /// Retrieve, Update, Remove and Sync of one web task: all four are the see, add, edit, remove
    /// permission of the task's space.
    /// </summary>
    [Serializable()]
    internal sealed class WebTaskManagementCheck : FSharpFunc<Unit, Ply<RequirementResult>> {
      public AuthorizationHandlerContext context;
      public WebTaskManagementAuthorizationRequirement requirement;
      public WebTaskResource resource;

      internal WebTaskManagementCheck(AuthorizationHandlerContext context, WebTaskManagementAuthorizationRequirement requirement, WebTaskResource resource) {
        this.context = context;
        this.requirement = requirement;
        this.resource = resource;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar) => Decide(context, resource.serverSpace);
    }

    [Serializable()]
    internal sealed class OrphanWebTaskManagementCheck : FSharpFunc<Unit, Ply<RequirementResult>> {
      public AuthorizationHandlerContext context;
      public OrphanWebTaskResource resource;

      internal OrphanWebTaskManagementCheck(AuthorizationHandlerContext context, OrphanWebTaskResource resource) {
        this.context = context;
        this.resource = resource;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar) => Decide(context, resource.serverSpace);
    }
  }
}
