using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.AgentContracts.Authentication;

namespace Morph.Agent.Authentication;

/// <summary>
/// In-memory implementation for storage of access token received from management server.
/// Bootstraps once at agent startup with OTP exchange; after that the session is immutable.
/// </summary>
public sealed partial class AgentSessionStore : IAgentSessionProvider, IAgentSessionValidator
{
    private readonly object _lock = new();
    /// <summary>
    /// RunContinuationsAsynchronously keeps waiters' continuations from running inline on the
    /// thread that calls TrySetResult in SetSession.
    /// </summary>
    private readonly TaskCompletionSource<SessionToken> _sessionReady =
        new(TaskCreationOptions.RunContinuationsAsynchronously);

    // Single immutable reference: SetSession writes once under _lock; reads
    // observe the published state via the volatile field.
    private volatile TokenHolder? _holder;

    // Holder avoids re-encoding the hex string on every read; the SessionToken and its
    // hex form are committed atomically by publishing the holder.
    private sealed class TokenHolder
    {
        public readonly SessionToken Token;
        public readonly string       Hex;

        public TokenHolder(SessionToken token)
        {
            Token = token;
            Hex   = token.ToHexString();
        }
    }

    /// <summary>Returns the session token or throws if not set.</summary>
    public SessionToken SessionToken => (_holder
        ?? throw new InvalidOperationException("Agent not authenticated")).Token;

    /// <summary>Returns the session token hex or throws if not set.</summary>
    public string SessionTokenHex => _holder?.Hex
        ?? throw new InvalidOperationException("Agent not authenticated");

    /// <inheritdoc />
    public async Task<SessionToken> WaitForSessionAsync(CancellationToken cancellationToken = default)
    {
        // Once the holder is published, callers get the token without touching the task.
        var snapshot = _holder;
        if (snapshot is not null)
            return snapshot.Token;

        return await _sessionReady.Task.WaitAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public void SetSession(SessionToken sessionToken)
    {
        // Empty tokens are rejected before locking, so they never use up the single allowed set.
        if (sessionToken.IsEmpty)
            throw new ArgumentException("Session token cannot be empty", nameof(sessionToken));

        // The lock makes the null check and the publish one step. A second caller always gets the
        // exception, and only one token is ever stored.
        lock (_lock)
        {
            if (_holder is not null)
                throw new InvalidOperationException("Session token has already been set");
            _holder = new TokenHolder(sessionToken);
        }

        // Runs after the lock is released. Only the first successful caller reaches here.
        _sessionReady.TrySetResult(sessionToken);
    }
}
