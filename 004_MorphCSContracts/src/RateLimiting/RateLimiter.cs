using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.CSContracts.RateLimiting;


/// <summary>
/// Default <see cref="IRateLimiter"/> implementation backed by an <see cref="IRateLimitStrategy"/>.
/// </summary>
public class RateLimiter : IDisposable, IRateLimiter
{
    /// <summary>
    /// All permit handling is forwarded to this strategy, so the strategy decides admission,
    /// waiting and lease behaviour.
    /// </summary>
    readonly IRateLimitStrategy _rateLimitStrategy;
    bool _disposed;


    /// <summary>
    /// Initializes a new <see cref="RateLimiter"/>.
    /// </summary>
    /// <param name="rateLimitStrategy">Strategy used to control admission.</param>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="rateLimitStrategy"/> is null.</exception>
    public RateLimiter(IRateLimitStrategy rateLimitStrategy)
    {
        _rateLimitStrategy = rateLimitStrategy ?? throw new ArgumentNullException(nameof(rateLimitStrategy));
    }



    /// <summary>
    /// A limiter that admits every call at once.
    /// </summary>
    public static RateLimiter Create()
        => new RateLimiter(new NoLimitStrategy());


    /// <summary>
    /// A limiter admitting requestLimit calls per requestLimitInterval seconds, minutes or hours.
    /// </summary>
    public static RateLimiter Create(int requestLimit, int requestLimitInterval, TimeIntervalType requestLimitIntervalType)
    {
        var perTime = requestLimitIntervalType switch
        {
            TimeIntervalType.Minute => TimeSpan.FromMinutes(requestLimitInterval),
            TimeIntervalType.Hour => TimeSpan.FromHours(requestLimitInterval),
            _ => TimeSpan.FromSeconds(requestLimitInterval)
        };

        return new RateLimiter(new RPSCompletedLimitStrategy(requestLimit, perTime));
    }



    /// <inheritdoc />
    public async Task<IDisposable> AcquireAsync(CancellationToken cancellationToken)
    {
        return await _rateLimitStrategy.AcquireAsync(cancellationToken);
    }


    /// <inheritdoc />
    public bool TryAcquire(out IDisposable? lease)
    {
        return _rateLimitStrategy.TryAcquire(out lease);
    }



    /// <summary>
    /// Releases the resources held by this instance.
    /// </summary>
    /// <param name="disposing">True when called from <see cref="Dispose()"/>; false from a finalizer (not used).</param>
    protected virtual void Dispose(bool disposing)
    {
        // The flag makes repeated Dispose calls harmless, so the strategy is disposed at most once
        // through this instance.
        if (!_disposed)
        {
            if (disposing)
            {
                _rateLimitStrategy.Dispose();
            }

            _disposed = true;
        }
    }


    /// <inheritdoc />
    public void Dispose()
    {
        // No finalizer is declared, so this is the only path that reaches the strategy disposal.
        Dispose(true);
    }

}
