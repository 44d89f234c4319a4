using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace App.Connectors
{
    /// <summary>
    /// The dataset reads of the boards and the analysis views (DatasetsOperations). The datasets are the data
    /// catalog's: with the catalog off in the space they are denied, as the boards are (BoardRequirementRules). The
    /// data a board shows (its sections' datasets and charts) is for those who see the boards; the analysis view of a
    /// source dataset or catalog item also for those who read the catalog assets; downloading from the analysis view
    /// is the download permission of the catalog (CatalogDownloadDatasetFiles).
    /// </summary>
    internal static class DatasetRequirementRules
    {
        [System.Serializable]
        internal sealed class DatasetsAccessCheck : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<RequirementResult>>
        {
            public AuthorizationHandlerContext context;
            public DatasetAuthorizationRequirement requirement;
            public SpaceResource resource;

            internal DatasetsAccessCheck(AuthorizationHandlerContext context, DatasetAuthorizationRequirement requirement, SpaceResource resource)
            {
                this.context = context;
                this.requirement = requirement;
                this.resource = resource;
            }

            public override Ply.Ply<RequirementResult> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                var spacePermissionsOption = context.effectivePermissions.TryGetForSpaceOption(resource.serverSpace);
                if (spacePermissionsOption == null)
                    return new Ply.Ply<RequirementResult>(RequirementResult.NotApplicable);

                var permissions = spacePermissionsOption.Value.effectivePermissions;
                bool hasPermission;
                switch (requirement.operationName.Tag)
                {
                    case DatasetsOperationName.Tags.GetSourceDsetAnalysisView:
                    case DatasetsOperationName.Tags.GetSourceCatalogAnalysisView:
                        hasPermission = permissions.Contains(SpaceRolePermission.BoardsSee) || permissions.Contains(SpaceRolePermission.CatalogReadAssets);
                        break;
                    case DatasetsOperationName.Tags.GetChartDatasetRequest:
                    case DatasetsOperationName.Tags.GetBoardSectionDataset:
                        hasPermission = permissions.Contains(SpaceRolePermission.BoardsSee);
                        break;
                    case DatasetsOperationName.Tags.SaveAnalysisView:
                        // A view is saved on the asset it belongs to (computed datasets and database queries, or static
                        // datasets): the permission to change assets of the space's catalog.
                        hasPermission = permissions.Contains(SpaceRolePermission.CatalogCreateComputedAssets) || permissions.Contains(SpaceRolePermission.CatalogCreateStaticAssets);
                        break;
                    default:
                        hasPermission = permissions.Contains(SpaceRolePermission.CatalogDownloadDatasetFiles);
                        break;
                }

                return new Ply.Ply<RequirementResult>(hasPermission ? RequirementResult.Authorize : RequirementResult.NotApplicable);
            }
        }

        [System.Serializable]
        internal sealed class DatasetsFeatureAccessCheck : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<RequirementResult>>
        {
            public SpaceResource resource;

            internal DatasetsFeatureAccessCheck(SpaceResource resource)
            {
                this.resource = resource;
            }

            public override Ply.Ply<RequirementResult> Invoke(Microsoft.FSharp.Core.Unit unitVar) =>
                new BoardRequirementRules.CatalogFeatureDisabledDenial(resource).Invoke(unitVar);
        }
    }
}
