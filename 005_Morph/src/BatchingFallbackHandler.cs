using Morph.DataDrivers.Integrators;
using Morph.FSContracts;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Base for handlers that take over sending a batch when batching has to fall back.
/// </summary>
internal abstract class BatchingFallbackHandler<TSource, TTarget>
{
    protected BatchingFallbackHandler()
    {
    }

    /// <summary>
    /// Decides per batch whether SendFallbackAsync should take over sending it.
    /// </summary>
    public abstract bool ShouldFallback(BatchingFallbackContext fallbackContext);

    /// <summary>
    /// Gets everything the normal batch path uses, so a derived handler can resend the dataset in
    /// its own way and report the outcome.
    /// </summary>
    public abstract Task<BatchingOutcome> SendFallbackAsync(
        Dataset dataset,
        int batchSize,
        IntegratorContext context,
        RowObjectMapper<TSource, TTarget> mapper,
        HttpMethod method,
        BatchingFallbackContext fallbackContext,
        IntegratorRequestService requestService,
        CancellationToken cancellation);
}
