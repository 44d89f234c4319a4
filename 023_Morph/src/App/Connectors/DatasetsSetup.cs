using System.Diagnostics;
using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace App.Connectors
{
    /// <summary>
    /// Fills the dataset requirement lists of <see cref="DatasetsOperations"/> in the order of their init
    /// levels, one operation name each (as DatasetsOperations.2.cs, another version, builds them).
    /// </summary>
    internal static class DatasetsSetup
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int DatasetsInit;

        static DatasetsSetup()
        {
            DatasetsOperations.SourceDsetAnalysisRequirements = new IAuthorizationRequirement[] { new DatasetAuthorizationRequirement(DatasetsOperationName.GetSourceDsetAnalysisView) };
            DatasetsOperations.DatasetsInitLevel = 1;
            DatasetsOperations.SourceCatalogAnalysisRequirements = new IAuthorizationRequirement[] { new DatasetAuthorizationRequirement(DatasetsOperationName.GetSourceCatalogAnalysisView) };
            DatasetsOperations.DatasetsInitLevel = 2;
            DatasetsOperations.ChartDatasetRequirements = new IAuthorizationRequirement[] { new DatasetAuthorizationRequirement(DatasetsOperationName.GetChartDatasetRequest) };
            DatasetsOperations.DatasetsInitLevel = 3;
            DatasetsOperations.BoardSectionDatasetRequirements = new IAuthorizationRequirement[] { new DatasetAuthorizationRequirement(DatasetsOperationName.GetBoardSectionDataset) };
            DatasetsOperations.DatasetsInitLevel = 4;
            DatasetsOperations.DatasetsDownloadRequirements = new IAuthorizationRequirement[] { new DatasetAuthorizationRequirement(DatasetsOperationName.DownloadInAnalysisView) };
            DatasetsOperations.DatasetsInitLevel = 5;
        }
    }
}
