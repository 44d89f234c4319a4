/*
 * Denies querybook requests in a space whose DataCatalog feature switch is Disabled.
 * CatalogDisabledDenial captures the space resource. A Disabled switch returns a Deny holding a
 * feature-disabled failure that names the space. Any other switch state returns NotApplicable,
 * leaving the outcome to other checks.
 */
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace App.Connectors
{
    internal static partial class QuerybookRequirementRules
    {
        [System.Serializable]
        internal sealed class CatalogDisabledDenial : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>>
        {
            public SpaceResource resource;

            [System.Diagnostics.DebuggerNonUserCode]
            internal CatalogDisabledDenial(Morph.Server.FSLogic.Authorization.Resources.SpaceResource resource)
            {
                this.resource = resource;
            }

            public override Ply.Ply<Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                Morph.Server.FSLogic.Models.Spaces.FeatureConfigurationBase catalogFeature = resource.serverSpace.SpaceFeatures.DataCatalog;

                // Only the Disabled tag of the DataCatalog feature denies; every other tag falls
                // through.
                if (catalogFeature.@switch.Tag == Morph.Server.FSLogic.Models.Spaces.SpaceFeatureToggle.Tags.Disabled)
                {
                    // The F# format places the space Name at %P(), so the failure message quotes
                    // that name.
                    return new Ply.Ply<RequirementResult>(RequirementResult.NewDeny(new AuthorizationFailureFeatureDisabled(Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<string>(new Microsoft.FSharp.Core.PrintfFormat<string, Microsoft.FSharp.Core.Unit, string, string, string>("Catalog is not enabled in the space '%P()')", new object[] { resource.serverSpace.Name }, null)))));
                }

                return new Ply.Ply<RequirementResult>(RequirementResult.NotApplicable);
            }
        }
    }
}
