/*
 * Refuses a request with a feature-disabled failure reason when the space's WebPages feature
 * toggle carries the Disabled tag. Any other toggle leaves the result NotApplicable, so the check
 * can block but never grant.
 */
using System;
using Microsoft.FSharp.Core;
using Ply;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.Spaces;

namespace App.Connectors {
  internal static class SpaceFeaturesChecks {
    [Serializable()]
    internal sealed class WebPagesFeatureCheck : FSharpFunc<Unit, Ply<RequirementResult>> {
      public SpaceResource resource;

      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal WebPagesFeatureCheck(
        SpaceResource resource
      ) {
        this.resource = resource;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar) {
        FeatureConfigurationBase a = resource.serverSpace.SpaceFeatures.WebPages;
        // Only the toggle's tag is compared. A toggle that is not Disabled passes through whatever
        // else it carries.
        if (a.@switch.Tag == SpaceFeatureToggle.Tags.Disabled)
          return new Ply<RequirementResult>(RequirementResult.NewDeny(new AuthorizationFailureFeatureDisabled("WebPages disabled")));

        return new Ply<RequirementResult>(RequirementResult.NotApplicable);
      }
    }
  }
}
