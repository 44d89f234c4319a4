/*
 * Decides web-space and web-automation requests from two sources: the ephemeral IsServerWebAdmin
 * flag and the role permissions the caller holds in the resource's server space. Three static
 * helpers look up the caller's permissions for that space and test one permission, returning false
 * when there is no entry. The requirement checks call these helpers only after the flag is false.
 * Each check stores its context, resource and, where needed, its requirement in fields, and
 * reduces the request to one boolean, often by switching on the operation tag. True becomes
 * Authorize and false becomes NotApplicable. None of these checks returns Deny, so they can grant
 * a request but never refuse it.
 */
using System;
using Microsoft.FSharp.Core;
using Ply;
using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace App.Connectors {
  internal static class SpacePermissionChecks {
    /// <summary>
    /// Looks up the caller's permissions for the ACL item's server space. A null option (F# None)
    /// means there is no entry for that space, which gives false instead of an exception.
    /// </summary>
    internal static bool HasAclItemSpacePermission(
      WebSpaceAclItemResource resource,
      AuthorizationHandlerContext context,
      SpaceRolePermission permission
    ) {
      var a = context.effectivePermissions.TryGetForSpaceOption(resource.serverSpace);
      if (!(a == null)) {
        var b = a;
        SpaceEffectivePermissions c = b.Value;

        return c.effectivePermissions.Contains(permission);
      }

      return false;
    }

    /// <summary>
    /// Uses the same lookup and single-permission test as the ACL-item helper, keyed by a
    /// WebSpaceResource; WebSpacePermittedDomainCheck uses it.
    /// </summary>
    internal static bool HasWebSpacePermission(
      WebSpaceResource resource,
      AuthorizationHandlerContext context,
      SpaceRolePermission permission
    ) {
      var a = context.effectivePermissions.TryGetForSpaceOption(resource.serverSpace);
      if (!(a == null)) {
        var b = a;
        SpaceEffectivePermissions c = b.Value;

        return c.effectivePermissions.Contains(permission);
      }

      return false;
    }

    /// <summary>
    /// The body is identical to HasWebSpacePermission; this is the helper that
    /// WebSpaceAclRequirementCheck calls.
    /// </summary>
    internal static bool HasWebSpaceAclPermission(
      WebSpaceResource resource,
      AuthorizationHandlerContext context,
      SpaceRolePermission permission
    ) {
      var a = context.effectivePermissions.TryGetForSpaceOption(resource.serverSpace);
      if (!(a == null)) {
        var b = a;
        SpaceEffectivePermissions c = b.Value;

        return c.effectivePermissions.Contains(permission);
      }

      return false;
    }

    /// <summary>
    /// Grants web-task access to callers who hold either WebAutomationManageExternalUsers or
    /// WebAutomationViewAddEditDeleteWebTasks in the space. Unlike the other checks here, it does
    /// not consult IsServerWebAdmin.
    /// </summary>
    [Serializable()]
    internal sealed class WebTasksAccessCheck : FSharpFunc<Unit, Ply<RequirementResult>> {
      public AuthorizationHandlerContext context;
      /// <summary>
      /// Supplies the server space whose role permissions are looked up.
      /// </summary>
      public WebSpaceResource resource;

      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal WebTasksAccessCheck(
        AuthorizationHandlerContext context,
        WebSpaceResource resource
      ) {
        this.context = context;
        this.resource = resource;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar) {
        var b = context.effectivePermissions.TryGetForSpaceOption(resource.serverSpace);
        bool e;
        if (!(b == null)) {
          var c = b;
          SpaceEffectivePermissions d = c.Value;
          // The first permission makes the second test unnecessary. For example, a caller holding
          // only ViewAddEditDeleteWebTasks still gets e true through the else branch.
          if (d.effectivePermissions.Contains(SpaceRolePermission.WebAutomationManageExternalUsers))
            e = true;
          else
            e = d.effectivePermissions.Contains(SpaceRolePermission.WebAutomationViewAddEditDeleteWebTasks);
        }
        else
          e = false;

        // When the space has no entry, e stays false and the result is NotApplicable, not Deny.
        if (e)
          return new Ply<RequirementResult>(RequirementResult.Authorize);

        return new Ply<RequirementResult>(RequirementResult.NotApplicable);
      }
    }

    /// <summary>
    /// Grants any request when the ephemeral IsServerWebAdmin flag is set; otherwise passes on without refusing.
    /// </summary>
    [Serializable()]
    internal sealed class EphemeralAccessCheck : FSharpFunc<Unit, Ply<RequirementResult>> {
      public AuthorizationHandlerContext context;

      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal EphemeralAccessCheck(
        AuthorizationHandlerContext context
      ) {
        this.context = context;
      }

      /// <summary>
      /// Reads only the flag and stores no resource, so the answer is the same for every space.
      /// </summary>
      public override Ply<RequirementResult> Invoke(Unit unitVar) {
        if (context.effectivePermissions.EphemeralPermissions.IsServerWebAdmin)
          return new Ply<RequirementResult>(RequirementResult.Authorize);

        return new Ply<RequirementResult>(RequirementResult.NotApplicable);
      }
    }

    /// <summary>
    /// Behaves exactly like EphemeralAccessCheck: authorizes on IsServerWebAdmin, otherwise NotApplicable.
    /// </summary>
    [Serializable()]
    internal sealed class EphemeralOnlyCheck : FSharpFunc<Unit, Ply<RequirementResult>> {
      public AuthorizationHandlerContext context;

      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal EphemeralOnlyCheck(
        AuthorizationHandlerContext context
      ) {
        this.context = context;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar) {
        if (context.effectivePermissions.EphemeralPermissions.IsServerWebAdmin)
          return new Ply<RequirementResult>(RequirementResult.Authorize);

        return new Ply<RequirementResult>(RequirementResult.NotApplicable);
      }
    }

    /// <summary>
    /// Decides ACL-item operations by the operation tag: the IsServerWebAdmin flag alone for tags 1 and 2, or
    /// IsServerWebAdmin or a space role for the rest.
    /// </summary>
    [Serializable()]
    internal sealed class WebSpaceAclItemRequirementCheck : FSharpFunc<Unit, Ply<RequirementResult>> {
      public AuthorizationHandlerContext context;
      /// <summary>
      /// Carries the operation name whose tag selects the branch in Invoke.
      /// </summary>
      public WebSpaceAclItemAuthorizationRequirement requirement;
      /// <summary>
      /// The ACL item's State.isSuspended flag limits what holders of the space role may do.
      /// </summary>
      public WebSpaceAclItemResource resource;

      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal WebSpaceAclItemRequirementCheck(
        AuthorizationHandlerContext context,
        WebSpaceAclItemAuthorizationRequirement requirement,
        WebSpaceAclItemResource resource
      ) {
        this.context = context;
        this.requirement = requirement;
        this.resource = resource;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar) {
        // The IsServerWebAdmin flag is read once and overrides the per-space role test in every branch.
        var a = context.effectivePermissions.EphemeralPermissions.IsServerWebAdmin;
        bool b;
        switch (requirement.operationMame.Tag) {
          case WebSpaceAclItemOperationName.Tags.UserUpdate:
            if (a)
              b = true;
            else {
              // Holders of external-user management may act only on entries that are not
              // suspended; a suspended entry yields NotApplicable unless IsServerWebAdmin is set.
              if (SpacePermissionChecks.HasAclItemSpacePermission(resource, context, SpaceRolePermission.WebAutomationManageExternalUsers))
                b = !resource.aclItem.State.isSuspended;
              else
                b = false;
            }

            break;
          // Tags 1 and 2 are open only to IsServerWebAdmin holders; a space role is not enough.
          case WebSpaceAclItemOperationName.Tags.Suspend:
            b = a;
            break;
          case WebSpaceAclItemOperationName.Tags.Activate:
            b = a;
            break;
          // Any other tag repeats the UserUpdate rule: the flag, or the role plus an entry that is
          // not suspended. A new operation tag therefore takes this role-based path unless it gets
          // its own case.
          default:
            if (a)
              b = true;
            else if (SpacePermissionChecks.HasAclItemSpacePermission(resource, context, SpaceRolePermission.WebAutomationManageExternalUsers))
              b = !resource.aclItem.State.isSuspended;
            else
              b = false;

            break;
        }

        if (b)
          return new Ply<RequirementResult>(RequirementResult.Authorize);

        return new Ply<RequirementResult>(RequirementResult.NotApplicable);
      }
    }

    /// <summary>
    /// Permitted-domain operations: tag 0 also accepts external-user management in the space, all
    /// other tags need IsServerWebAdmin.
    /// </summary>
    [Serializable()]
    internal sealed class WebSpacePermittedDomainCheck : FSharpFunc<Unit, Ply<RequirementResult>> {
      public AuthorizationHandlerContext context;
      public WebSpacePermittedDomainAuthorizationRequirement requirement;
      public WebSpaceResource resource;

      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal WebSpacePermittedDomainCheck(
        AuthorizationHandlerContext context,
        WebSpacePermittedDomainAuthorizationRequirement requirement,
        WebSpaceResource resource
      ) {
        this.context = context;
        this.requirement = requirement;
        this.resource = resource;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar) {
        // The flag is read once. The space lookup runs only for RetrieveCurrentConfig, and only
        // when the flag is false.
        var a = context.effectivePermissions.EphemeralPermissions.IsServerWebAdmin;
        bool b;
        switch (requirement.operationMame.Tag) {
          // Reading the current configuration is the only operation here that a caller without
          // IsServerWebAdmin can reach, through WebAutomationManageExternalUsers in the space. No
          // suspension state is consulted.
          case WebSpacePermittedDomainsOperationName.Tags.RetrieveCurrentConfig:
            if (a)
              b = true;
            else
              b = SpacePermissionChecks.HasWebSpacePermission(resource, context, SpaceRolePermission.WebAutomationManageExternalUsers);

            break;
          case WebSpacePermittedDomainsOperationName.Tags.ManageAllowList:
            b = a;
            break;
          // New tags land in this default and need the flag, so they stay restricted to
          // IsServerWebAdmin holders until they get their own case.
          default:
            b = a;
            break;
        }

        if (b)
          return new Ply<RequirementResult>(RequirementResult.Authorize);

        return new Ply<RequirementResult>(RequirementResult.NotApplicable);
      }
    }

    /// <summary>
    /// ACL operations on a web space: tags 5 and 6 need IsServerWebAdmin; every other tag, including 3 via the
    /// default, also accepts external-user management.
    /// </summary>
    [Serializable()]
    internal sealed class WebSpaceAclRequirementCheck : FSharpFunc<Unit, Ply<RequirementResult>> {
      public AuthorizationHandlerContext context;
      public WebSpaceAclAuthorizationRequirement requirement;
      public WebSpaceResource resource;

      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal WebSpaceAclRequirementCheck(
        AuthorizationHandlerContext context,
        WebSpaceAclAuthorizationRequirement requirement,
        WebSpaceResource resource
      ) {
        this.context = context;
        this.requirement = requirement;
        this.resource = resource;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar) {
        // The flag is read once before the switch. The role lookup through
        // HasWebSpaceAclPermission runs only when the flag is false.
        var a = context.effectivePermissions.EphemeralPermissions.IsServerWebAdmin;
        bool b;
        switch (requirement.operationMame.Tag) {
          // ListAcl, AddSingleUser, InitiateUserUpdate and InitiateBatchDelete share one rule: the
          // flag, or WebAutomationManageExternalUsers in the space. For example, a caller without
          // the flag but with that role who adds one user gets Authorize.
          case WebSpaceAclOperationName.Tags.ListAcl:
            if (a)
              b = true;
            else
              b = SpacePermissionChecks.HasWebSpaceAclPermission(resource, context, SpaceRolePermission.WebAutomationManageExternalUsers);

            break;
          case WebSpaceAclOperationName.Tags.AddSingleUser:
            if (a)
              b = true;
            else
              b = SpacePermissionChecks.HasWebSpaceAclPermission(resource, context, SpaceRolePermission.WebAutomationManageExternalUsers);

            break;
          case WebSpaceAclOperationName.Tags.InitiateUserUpdate:
            if (a)
              b = true;
            else
              b = SpacePermissionChecks.HasWebSpaceAclPermission(resource, context, SpaceRolePermission.WebAutomationManageExternalUsers);

            break;
          case WebSpaceAclOperationName.Tags.InitiateBatchDelete:
            if (a)
              b = true;
            else
              b = SpacePermissionChecks.HasWebSpaceAclPermission(resource, context, SpaceRolePermission.WebAutomationManageExternalUsers);

            break;
          // Batch suspend and batch activation depend on the flag alone. A role holder who may add
          // or delete users still gets NotApplicable for these operations.
          case WebSpaceAclOperationName.Tags.InitiateBatchSuspend:
            b = a;
            break;
          case WebSpaceAclOperationName.Tags.InitiateBatchActivation:
            b = a;
            break;
          // The default follows the role-or-flag rule. A tag added later is therefore open to
          // external-user managers unless it gets its own case, as the batch suspend and
          // activation tags have.
          default:
            if (a)
              b = true;
            else
              b = SpacePermissionChecks.HasWebSpaceAclPermission(resource, context, SpaceRolePermission.WebAutomationManageExternalUsers);

            break;
        }

        if (b)
          return new Ply<RequirementResult>(RequirementResult.Authorize);

        return new Ply<RequirementResult>(RequirementResult.NotApplicable);
      }
    }

    /// <summary>
    /// Every operation tag reduces to the IsServerWebAdmin flag, so space management is granted only to IsServerWebAdmin
    /// holders.
    /// </summary>
    [Serializable()]
    internal sealed class WebSpaceManagementCheck : FSharpFunc<Unit, Ply<RequirementResult>> {
      public AuthorizationHandlerContext context;
      public WebSpaceManagementAuthorizationRequirement requirement;

      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal WebSpaceManagementCheck(
        AuthorizationHandlerContext context,
        WebSpaceManagementAuthorizationRequirement requirement
      ) {
        this.context = context;
        this.requirement = requirement;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar) {
        // Every case assigns this value, so only the flag decides the result, whatever the
        // operation tag.
        var a = context.effectivePermissions.EphemeralPermissions.IsServerWebAdmin;
        bool b;
        switch (requirement.operationMame.Tag) {
          case WebSpaceManagementOperationName.Tags.RetrieveWebSpaceConfig:
            if (a)
              b = true;
            else
              b = a;

            break;
          case WebSpaceManagementOperationName.Tags.RemoveWebSpace:
            b = a;
            break;
          case WebSpaceManagementOperationName.Tags.UpdateWebSpace:
            b = a;
            break;
          case WebSpaceManagementOperationName.Tags.UploadLogo:
            b = a;
            break;
          case WebSpaceManagementOperationName.Tags.RemoveLogo:
            b = a;
            break;
          default:
            b = a;
            break;
        }

        if (b)
          return new Ply<RequirementResult>(RequirementResult.Authorize);

        return new Ply<RequirementResult>(RequirementResult.NotApplicable);
      }
    }
  }
}
