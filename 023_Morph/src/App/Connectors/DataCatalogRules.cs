/*
 * Denies any request in a space whose DataCatalog feature switch is Disabled, using the fixed
 * failure message "DataCatalog disabled". DataCatalogDisabledDenial captures the space resource.
 * Any other switch state yields NotApplicable, which leaves the decision to other checks.
 */
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace App.Connectors
{
    internal static class DataCatalogRules
    {
        [System.Serializable]
        internal sealed class DataCatalogDisabledDenial : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>>
        {
            public SpaceResource resource;

            [System.Diagnostics.DebuggerNonUserCode]
            internal DataCatalogDisabledDenial(SpaceResource resource)
            {
                this.resource = resource;
            }

            public override Ply.Ply<Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                Morph.Server.FSLogic.Models.Spaces.FeatureConfigurationBase catalogFeature = resource.serverSpace.SpaceFeatures.DataCatalog;

                // Only the Disabled tag produces a Deny; every other tag falls through.
                if (catalogFeature.@switch.Tag == Morph.Server.FSLogic.Models.Spaces.SpaceFeatureToggle.Tags.Disabled)
                {
                    return new Ply.Ply<RequirementResult>(RequirementResult.NewDeny(new AuthorizationFailureFeatureDisabled("DataCatalog disabled")));
                }

                return new Ply.Ply<RequirementResult>(RequirementResult.NotApplicable);
            }
        }
    }
}
