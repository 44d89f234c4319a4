/*
 * Cancels computations that are still handling their uploads. It applies only in the Quarantining,
 * PullingUploads and TransferringUploads states. CancelAsync asks the upload orchestrator to
 * cancel the upload by computation id and finishes at once. Neither method uses the message or the
 * token.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.BusinessLogic.Services.FileUploads;


namespace Morph.Server.BusinessLogic.Services.ComputationServices.Uploads
{
    public class UploadCancellationStrategy : IUploadCancellationStrategy
    {
        readonly IUploadOrchestrator _orchestrator;

        public UploadCancellationStrategy(IUploadOrchestrator orchestrator)
        {
            _orchestrator = orchestrator;
        }

        public ValueTask<bool> IsApplicable(Computation computation, ComputationMessageBase message, CancellationToken token)
        {
            switch (computation.ComputationState)
            {
                case ComputationState.Quarantining:
                case ComputationState.PullingUploads:
                case ComputationState.TransferringUploads:
                    // Every other state, including running and finished ones, is left to other
                    // cancellation strategies.
                    return new ValueTask<bool>(true);
            }

            return new ValueTask<bool>(false);
        }

        public ValueTask CancelAsync(Computation computation, ComputationMessageBase message, CancellationToken token)
        {
            _orchestrator.CancelUpload(computation.ComputationId);
            // The default ValueTask is already complete, so callers continue at once.
            return default;
        }
    }
}
