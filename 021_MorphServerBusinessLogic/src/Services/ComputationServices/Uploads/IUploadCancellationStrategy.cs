/*
 * A check-and-act pair for cancelling uploads: IsApplicable tests a computation and message, and
 * CancelAsync acts on the same pair.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.Uploads;

public interface IUploadCancellationStrategy
{
    /// <summary>
    /// Both members return ValueTask, so each result may be awaited only once.
    /// </summary>
    ValueTask<bool> IsApplicable(Computation computation, ComputationMessageBase message,
        CancellationToken token);

    ValueTask CancelAsync(Computation computation, ComputationMessageBase message, CancellationToken token);
}
