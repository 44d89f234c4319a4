/*
 * Denies requests in a space whose DataCatalog feature switch is Disabled.
 * CatalogFeatureDisabledDenial captures the space resource, and its Invoke reads the DataCatalog
 * feature configuration of that space. A Disabled switch yields a Deny that carries a
 * feature-disabled failure naming the space. Any other switch state yields NotApplicable, leaving
 * the decision to other checks.
 */
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace App.Connectors
{
    internal static partial class BoardRequirementRules
    {
        [System.Serializable]
        internal sealed class CatalogFeatureDisabledDenial : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>>
        {
            public SpaceResource resource;

            [System.Diagnostics.DebuggerNonUserCode]
            internal CatalogFeatureDisabledDenial(Morph.Server.FSLogic.Authorization.Resources.SpaceResource resource)
            {
                this.resource = resource;
            }

            public override Ply.Ply<Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                Morph.Server.FSLogic.Models.Spaces.FeatureConfigurationBase catalogFeature = resource.serverSpace.SpaceFeatures.DataCatalog;

                // Only the Disabled tag denies; every other toggle tag falls through to
                // NotApplicable.
                if (catalogFeature.@switch.Tag == Morph.Server.FSLogic.Models.Spaces.SpaceFeatureToggle.Tags.Disabled)
                {
                    // The F# printf format puts the space's Name in place of %P(), so the failure
                    // message shows the space name in quotes.
                    return new Ply.Ply<RequirementResult>(RequirementResult.NewDeny(new AuthorizationFailureFeatureDisabled(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<string>(new Microsoft.FSharp.Core.PrintfFormat<string, Microsoft.FSharp.Core.Unit, string, string, string>("Catalog is not enabled in the space '%P()')", new object[] { resource.serverSpace.Name }, null)))));
                }

                return new Ply.Ply<RequirementResult>(RequirementResult.NotApplicable);
            }
        }
    }
}
