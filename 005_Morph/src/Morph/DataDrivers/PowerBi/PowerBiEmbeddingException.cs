/*
 * Exception that carries a PowerBiEmbeddingFailure category and an optional retry delay in
 * seconds, both set in the constructor and exposed read-only for callers to inspect.
 */
using System;

namespace Morph.DataDrivers.PowerBi;

public sealed class PowerBiEmbeddingException : Exception
{
    private readonly PowerBiEmbeddingFailure _failure;
    private readonly int? _retryAfterSeconds;

    public PowerBiEmbeddingException(PowerBiEmbeddingFailure failure, string message, int? retryAfterSeconds = null, Exception innerException = null) : base(message, innerException)
    {
        _failure = failure;
        _retryAfterSeconds = retryAfterSeconds;
    }

    public PowerBiEmbeddingFailure Failure => _failure;

    /// <summary>
    /// Null when the constructor was given no delay.
    /// </summary>
    public int? RetryAfterSeconds => _retryAfterSeconds;
}
