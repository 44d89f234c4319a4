/*
 * Fallback step that sends the rows from a given offset as a single request of at most the
 * configured size, and turns an API failure into a fallback outcome instead of an exception.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.Integrators;
using Newtonsoft.Json.Linq;
using Dataset = Morph.FSContracts.Dataset;

/// <summary>
/// Sends a batch of rows in one request and reports a fallback outcome when the API fails.
/// </summary>
internal sealed class BatchingCommand<TRequestIn, TRequestOut> : BatchingFallbackHandler<TRequestIn, TRequestOut>
{
    private readonly int rowsInBatch;

    public BatchingCommand(int rowsInBatch)
    {
        this.rowsInBatch = rowsInBatch;
    }

    public override bool ShouldFallback(BatchingFallbackContext context)
    {
        // Accepts every context, so this handler is always tried.
        return true;
    }

    public override async Task<BatchingOutcome> SendFallbackAsync(Dataset inputDataset,
        int skip,
        IntegratorContext context,
        RowObjectMapper<TRequestIn, TRequestOut> mapper,
        HttpMethod httpMethod,
        BatchingFallbackContext fallbackContext,
        IntegratorRequestService irs,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var command = mapper.BuildCommand(context, inputDataset, skip, rowsInBatch, cancellationToken);

            // A null command means there are no rows to send, which is reported as an empty
            // outcome.
            if (command == null)
                return BatchingOutcome.Empty();

            await irs.CustomRequest(context, httpMethod)
                     .WithBody(command)
                     .ExecuteGetJToken(cancellationToken);

            // The next offset is skip plus the rows sent, so skip 100 with 50 rows gives 150. The
            // response body is discarded.
            return BatchingOutcome.Create(skip + command.RowCount, BatchingOutcome.BatchingEntry.CreateRange(command.RowCount));
        }
        catch (ApiException apiEx)
        {
            // Only ApiException is caught here; other exceptions and cancellation propagate to the
            // caller.
            return BatchingOutcome.ForFallback(fallbackContext.CreateLinked(apiEx));
        }
    }
}
