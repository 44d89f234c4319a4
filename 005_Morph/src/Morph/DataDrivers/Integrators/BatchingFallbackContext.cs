using System.Runtime.ExceptionServices;

namespace Morph.DataDrivers.Integrators
{
    /// <summary>
    /// What the fallback chain knows about the failure of the previous strategy: the API error it
    /// got (none for <see cref="None"/>, the start of a chain) and the context it failed in turn.
    /// </summary>
    public sealed class BatchingFallbackContext
    {
        public static readonly BatchingFallbackContext None = new BatchingFallbackContext(null, null);

        private BatchingFallbackContext(ApiException error, BatchingFallbackContext previous)
        {
            Error = error;
            Previous = previous;
        }

        /// <summary>The API error of the failed batch, or null.</summary>
        public ApiException Error { get; }

        /// <summary>The context the failed strategy was given.</summary>
        public BatchingFallbackContext Previous { get; }

        /// <summary>The status code of the failed request, or null when there is none.</summary>
        public int? ErrorCode => Error?.Code;

        /// <summary>A context for the given error that follows on from this one.</summary>
        public BatchingFallbackContext CreateLinked(ApiException error)
        {
            return new BatchingFallbackContext(error, this);
        }

        /// <summary>Rethrows the API error, if there is one.</summary>
        public void PropagateAsApiException()
        {
            if (Error != null)
                ExceptionDispatchInfo.Capture(Error).Throw();
        }
    }
}
