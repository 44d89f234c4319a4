/*
 * Issues short-lived one-time bootstrap codes to agent instances and trades each code for a random
 * session token, replacing any earlier session of the same worker. Pending codes sit in a
 * concurrent map keyed by the code string, holding the owning worker ID and an expiry time.
 * Sessions live in two maps, token to session and worker ID to token, which are always changed
 * together under one lock so they stay in step. Expired codes are swept at the start of each
 * create and exchange call.
 */
using Morph.AgentContracts.Authentication;
using Morph.Server.FSLogic.Interfaces;
using System.Collections.Concurrent;

namespace Morph.Server.BusinessLogic.ComputingAgents.WorkerSessions;

public sealed class RemoteRemoteAgentsSessionManager : IRemoteRemoteAgentsSessionManager, IRemoteAgentsSessions
{
    private readonly Server.FSLogic.Interfaces.IDateTimeProvider _dateTimeProvider;
    private readonly ConcurrentDictionary<string, PendingOtp> _pendingOtps = new();
    private readonly ConcurrentDictionary<SessionToken, WorkerSession> _sessionsById = new();
    private readonly ConcurrentDictionary<Guid, SessionToken> _sessionIdByWorkerId = new();
    private readonly object _sessionLock = new object();

    /// <summary>
    /// A code created at time t is accepted until t plus two minutes, measured on the injected
    /// clock.
    /// </summary>
    private readonly TimeSpan _otpLifetime = TimeSpan.FromMinutes(2);
    public RemoteRemoteAgentsSessionManager(Server.FSLogic.Interfaces.IDateTimeProvider dateTimeProvider)
    {
        _dateTimeProvider = dateTimeProvider ?? throw new ArgumentNullException(nameof(dateTimeProvider));
    }

    public string CreateBootstrapOtp(Guid agentInstanceId)
    {
        if (Guid.Empty == agentInstanceId)
            throw new ArgumentException("Worker instance ID cannot be empty.", nameof(agentInstanceId));

        CleanupExpiredOtps();

        // This yields a 64-character uppercase hex string, which is the key later matched exactly
        // by the exchange.
        string otp = Convert.ToHexString(
            System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));   // 32 bytes = 256 bits OTP

        PendingOtp pendingOtp = new(agentInstanceId, _dateTimeProvider.UtcNow + _otpLifetime);
        // The indexer overwrites, so an identical code would replace the earlier entry rather than
        // fail.
        _pendingOtps[otp] = pendingOtp;

        return otp;
    }

    public bool TryExchangeBootstrap(Guid workerId, string otp, out SessionToken sessionToken)
    {
        sessionToken = default;

        if (string.IsNullOrWhiteSpace(otp))
            return false;

        CleanupExpiredOtps();

        // Removing before the checks makes each code single-use: a wrong worker ID or an expired
        // code still consumes it.
        if (!_pendingOtps.TryRemove(otp, out var pending))
            return false;

        if (pending.WorkerInstanceId != workerId)
            return false;

        // The comparison is strict, so a code is still accepted at exactly its expiry instant,
        // matching the sweep's boundary.
        if (pending.ExpiresAt < _dateTimeProvider.UtcNow)
            return false;

        SessionToken token = SessionToken.CreateRandom();
        sessionToken = token;

        DateTime now = _dateTimeProvider.UtcNow;
        var session = new WorkerSession(workerId, now);
        // Replacing the old token and writing both maps inside the lock stops two exchanges for
        // the same worker from leaving an orphaned session.
        lock (_sessionLock)
        {
            if (_sessionIdByWorkerId.TryGetValue(workerId, out SessionToken oldToken))
                _sessionsById.TryRemove(oldToken, out _);

            _sessionsById[token] = session;
            _sessionIdByWorkerId[workerId] = token;
        }

        return true;
    }

    public bool TryValidateSession(SessionToken token, out Guid workerId)
    {
        workerId = Guid.Empty;

        if (token.IsEmpty)
            return false;

        // This lookup takes no lock and checks no age, so a session stays valid until it is
        // replaced or removed.
        if (!_sessionsById.TryGetValue(token, out WorkerSession session))
            return false;

        workerId = session.WorkerInstanceId;

        return true;
    }

    public bool TryGetSessionTokenByWorkerId(Guid workerInstanceId, out SessionToken sessionToken)
    {
        sessionToken = default;

        lock (_sessionLock)
        {
            return _sessionIdByWorkerId.TryGetValue(workerInstanceId, out sessionToken);
        }
    }

    public bool RemoveByAgentInstanceId(Guid agentInstanceId)
    {
        bool removedAny = false;

        lock (_sessionLock)
        {
            // Dropping the worker mapping and its session together keeps the token map free of
            // entries no worker points to.
            if (_sessionIdByWorkerId.TryRemove(agentInstanceId, out SessionToken token))
            {
                _sessionsById.TryRemove(token, out _);
                removedAny = true;
            }
        }

        // Pending OTP delete as well:
        var toRemove = new List<string>();
        // Pending codes are swept outside the lock, and the result is true if a session or any
        // code was removed.
        foreach (var kvp in _pendingOtps)
        {
            if (kvp.Value.WorkerInstanceId == agentInstanceId)
                toRemove.Add(kvp.Key);
        }
        foreach (var key in toRemove)
        {
            _pendingOtps.TryRemove(key, out _);
            removedAny = true;
        }

        return removedAny;
    }

    private bool RemoveSessionInternal(SessionToken token, Guid workerId)
    {
        bool removedAny = false;

        lock (_sessionLock)
        {
            // Remove session based on token
            _sessionsById.TryRemove(token, out _);

            // If this token is current for the worker, remove also the mapping
            if (_sessionIdByWorkerId.TryGetValue(workerId, out SessionToken currentToken)
                && currentToken == token)
            {
                _sessionIdByWorkerId.TryRemove(workerId, out _);
                removedAny = true;
            }
        }

        return removedAny;
    }

    private void CleanupExpiredOtps()
    {
        DateTime now = _dateTimeProvider.UtcNow;

        // Enumerating a concurrent dictionary while removing from it is allowed and does not
        // throw.
        foreach (var kvp in _pendingOtps)
        {
            if (kvp.Value.ExpiresAt < now)
            {
                _pendingOtps.TryRemove(kvp.Key, out _);
            }
        }
    }

    private sealed record PendingOtp(Guid WorkerInstanceId, DateTime ExpiresAt);
    private sealed record WorkerSession(Guid WorkerInstanceId, DateTime CreatedAt);
}
