/*
 * Implements dataset operations by delegation. Append hands the request's target and appendix file
 * paths, its encryption setting and its append mode to DatasetExportDriver.AppendFileToFile, then
 * wraps the warnings that come back in a DatasetAppendResult. CreateChartDataset forwards the
 * request and token to the space boards charts service unchanged.
 */
using System;
using System.Threading;
using Morph.Server.BusinessLogic.Boards;
using Morph.Server.BusinessLogic.ComputingAgents.Models.DatasetOps;
using Morph.Server.BusinessLogic.Services.Boards;
using Morph.DataDrivers.Hibc;

namespace Morph.Server.BusinessLogic.Services.DatasetOperations
{
    /// <summary>
    /// Performs dataset operations: appending one dataset file to another and
    /// building board chart datasets.
    /// </summary>
    public class DatasetOperationsUtility : IDatasetOperationsUtility
    {
        private readonly ISpaceBoardsChartsService _SpaceBoardsChartsService;

        public DatasetOperationsUtility(ISpaceBoardsChartsService spaceBoardsChartsService)
        {
            // A null service is rejected here, so CreateChartDataset can rely on the field.
            if (spaceBoardsChartsService is null)
            {
                throw new ArgumentNullException(nameof(spaceBoardsChartsService));
            }

            _SpaceBoardsChartsService = spaceBoardsChartsService;
        }


        public DatasetAppendResult Append(DatasetAppendRequest request, CancellationToken token)
        {
            // The encryption descriptor is converted with ToEncryptionSetting before the call, and
            // the token goes to the driver unchanged.
            var warnings = DatasetExportDriver.AppendFileToFile(
                request.TargetDsetFilePath,
                request.AppendixDsetFilePath,
                request.EncryptionModeDescriptor.ToEncryptionSetting(),
                request.AppendMode,
                token);
            return new DatasetAppendResult { Warnings = warnings };
        }

        public BoardChartDatasetResult CreateChartDataset(BoardChartDatasetRequest request, CancellationToken token)
        {
            return _SpaceBoardsChartsService.GetChartDataset(request, token);
        }
    }
}
