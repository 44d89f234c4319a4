using System.Diagnostics;
using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace App.Connectors
{
    /// <summary>
    /// Fills the dataset requirement lists of <see cref="DatasetsOperations"/> in the order of their init
    /// levels, from the lists DatasetsOperations.2.cs builds for the same operations.
    /// </summary>
    internal static class DatasetsSetup
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int DatasetsInit;

        static DatasetsSetup()
        {
            DatasetsOperations.SourceDsetAnalysisRequirements = DatasetsOperations.GetSourceDataset;
            DatasetsOperations.DatasetsInitLevel = 1;
            DatasetsOperations.SourceCatalogAnalysisRequirements = DatasetsOperations.GetSourceCatalog;
            DatasetsOperations.DatasetsInitLevel = 2;
            DatasetsOperations.ChartDatasetRequirements = DatasetsOperations.GetChartDataset;
            DatasetsOperations.DatasetsInitLevel = 3;
            DatasetsOperations.BoardSectionDatasetRequirements = new IAuthorizationRequirement[] { new DatasetAuthorizationRequirement(DatasetsOperationName.GetBoardSectionDataset) };
            DatasetsOperations.DatasetsInitLevel = 4;
            DatasetsOperations.DatasetsDownloadRequirements = DatasetsOperations.DownloadDatasetInAnalysisView;
            DatasetsOperations.DatasetsInitLevel = 5;
        }
    }
}
