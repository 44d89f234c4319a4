/*
 * Publishes a finished run session. A successful table result is serialized into an in-memory
 * buffer and handed to the result publishing service; when the dataset has more rows than a
 * positive preview cap, a truncated copy is serialized as a preview too. The returned ticket
 * becomes a dataset reference in the success report. Every other state is mapped and reported as
 * it is, with no publishing.
 */
using Morph.Engine.RunSession;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Models;
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model;
using Morph.DataDrivers.Hibc;
using Morph.CSContracts.Database;
using System.IO;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders
{
    public class DatasetIntoResultStorePublisher : IRunSessionResultPublisher
    {
        private readonly IRunSessionResultPublishingService _runSessionResultPublishingService;

        public DatasetIntoResultStorePublisher(IRunSessionResultPublishingService runSessionResultPublishingService)
        {
            this._runSessionResultPublishingService = runSessionResultPublishingService;
        }

        public async Task PushAsync(
            RunSessionResultOutput output,
            RunSessionState runSessionState,
            RunSessionContext runSessionContext)
        {
            // Only a Success state that carries a TableResult is published; every other state,
            // including other successful result kinds, is reported directly below.
            if (runSessionState is RunSessionState.Success success
                && success.Item is RunSessionSuccessResult.TableResult tableResult)
            {
                await PushDataSetAsync(runSessionContext, tableResult.Item);
            }
            else
            {
                runSessionContext.RunSessionReporter.ReportFinished(RunSessionAgentMapper.MapState(runSessionState));
            }
        }

        /// <summary>
        /// Rejects a null context, result, table or output dataset; a null dataset raises a plain
        /// Exception.
        /// </summary>
        private async Task PushDataSetAsync(RunSessionContext context, RunTableResult tableResult)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (tableResult == null) throw new ArgumentNullException(nameof(tableResult));

            var table = tableResult.Table ?? throw new ArgumentNullException("table");

            Dataset dataset = table.Output?.Dataset ?? throw new Exception("Nothing to process: the result dataset is null. Please contact support.");

            // The metadata marks the analysis view as present only when it is non-null and not
            // empty.
            var datasetMetadata = DatasetFileMetadata.CreateFromRuntime(tableResult.RuntimeName, tableResult.Project, tableResult.RunId, dataset.Length, dataset.Width, 0, table.AnalysisView != null && !table.AnalysisView.IsEmpty);

            var x = new DatasetExportDriver(dataset, table.AnalysisView, DatasetEncryptionSetting.Disabled, datasetMetadata);

            // The buffer is registered with the context for disposal rather than disposed here, so
            // it stays open for the publishing call below.
            MemoryStream buffer = new MemoryStream();
            context.RegisterForDispose(buffer);
            x.ExportToStream(buffer, context.CancellationToken);
            // Rewound after export so the publisher reads from the first byte.
            buffer.Position = 0;
            
            // build a bounded preview when the dataset exceeds the requested preview row cap
            MemoryStream? previewBuffer = null;
            // No preview when the cap is null, zero or negative, or the dataset fits. Example: cap
            // 100 and 250 rows keep rows 0 through 99; with 80 rows no preview is built.
            if (context.Request.Options.PreviewRowsCap is int cap && cap > 0 && dataset.Length > cap)
            {
                try
                {
                    var previewDataset = new Dataset(
                        Morph.DataServices.DatasetModule.keepRows(0, cap - 1, dataset.Fields));
                    // The preview gets userless metadata built from its own row and column counts.
                    var previewMetadata = DatasetFileMetadata.CreateUserless(
                        previewDataset.Length, previewDataset.Width,
                        table.AnalysisView != null && !table.AnalysisView.IsEmpty);
                    var previewDriver = new DatasetExportDriver(previewDataset, table.AnalysisView, DatasetEncryptionSetting.Disabled, previewMetadata);
                    previewBuffer = new MemoryStream();
                    context.RegisterForDispose(previewBuffer);
                    previewDriver.ExportToStream(previewBuffer, context.CancellationToken);
                    previewBuffer.Position = 0;
                }
                catch
                {
                    // preview is best-effort; fall back to no preview
                    previewBuffer = null;
                }
            }

            Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model.RunSessionResult.ResultTicket resultData;
            // Which call is made depends only on whether a preview buffer was produced.
            if (previewBuffer != null)
            {
                resultData = await _runSessionResultPublishingService.PublishWithPreviewAsync(buffer, previewBuffer, context.Request.Options.SpaceName, table.Name, context.CancellationToken);
            }
            else
            {
                resultData = await _runSessionResultPublishingService.PublishAsync(buffer, context.Request.Options.SpaceName, table.Name, context.CancellationToken);
            }
            // The reference carries the ticket content, table name and the full dataset's row and
            // column counts, not the preview's.
            var reference = Morph.Server.FSLogic.Models.ComputationResultSuccessPayload.NewDatasetRef(resultData.TicketContent, table.Name, dataset.Length, dataset.Width);

            context.RunSessionReporter.ReportFinished(new RunSessionStateModel.Success(reference));
        }
    }
}
