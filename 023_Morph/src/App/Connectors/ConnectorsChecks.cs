/*
 * Two checks control access to connectors in a space. The first refuses when the space's
 * Connectors feature toggle is Disabled and otherwise stays NotApplicable. The second authorizes
 * only callers whose permissions for the space include RepositoryReadConnectors, and refuses
 * everyone else. Each check stores its inputs in public fields when built, and when invoked with
 * unit it wraps its RequirementResult in a Ply.
 */
using System;
using Microsoft.FSharp.Core;
using Ply;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.Spaces;

namespace App.Connectors {
  internal static class ConnectorsChecks {
    [Serializable()]
    internal sealed class ConnectorsFeatureCheck : FSharpFunc<Unit, Ply<RequirementResult>> {
      public SpaceResource resource;

      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal ConnectorsFeatureCheck(SpaceResource resource) {
        this.resource = resource;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar) {
        FeatureConfigurationBase a = resource.serverSpace.SpaceFeatures.Connectors;
        // Only the Disabled tag refuses. Any other toggle value falls through to NotApplicable, so
        // this check can block a request but can never grant one.
        if (a.@switch.Tag == SpaceFeatureToggle.Tags.Disabled)
          return new Ply<RequirementResult>(RequirementResult.NewDeny(new AuthorizationFailureFeatureDisabled("The Connectors feature is not enabled for this space")));

        return new Ply<RequirementResult>(RequirementResult.NotApplicable);
      }
    }

    [Serializable()]
    internal sealed class ConnectorsReadCheck : FSharpFunc<Unit, Ply<RequirementResult>> {
      public AuthorizationHandlerContext context;

      public SpaceResource resource;

      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal ConnectorsReadCheck(
        AuthorizationHandlerContext context,
        SpaceResource resource
      ) {
        this.context = context;
        this.resource = resource;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar) {
        var a = context.effectivePermissions.TryGetForSpaceOption(resource.serverSpace);
        // An F# None option is null, meaning the caller has no permissions for this space. That
        // case falls through to the Deny below, the same as holding other permissions but not this
        // one.
        if (!(a == null)) {
          var b = a;
          SpaceEffectivePermissions c = b.Value;

          if (c.effectivePermissions.Contains(SpaceRolePermission.RepositoryReadConnectors)) {
            return new Ply<RequirementResult>(RequirementResult.Authorize);
          }
        }

        return new Ply<RequirementResult>(RequirementResult.NewDeny(new AuthorizationFailureReason("The caller does not have the 'read connectors' permission for this space")));
      }
    }
  }
}
