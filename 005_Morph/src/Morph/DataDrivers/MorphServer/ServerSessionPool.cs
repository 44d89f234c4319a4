/*
 * Caches one open server session per connector identity and hands it back on later requests,
 * opening a new one only when none can be reused. Lookups first run without locking. On a miss, a
 * single semaphore serializes opening. The opening path waits for the server to report Ready,
 * checks the cache again and then stores the new session. Sessions found closed, unreachable or
 * replaced are recorded in a second map as expired, and that map is purged on each open, disposing
 * the API clients whose mark is older than the time-to-live.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Network;
using Morph.CSContracts.ServerLink;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;

namespace Morph.DataDrivers.MorphServer
{
    public class ServerSessionPool : IServerSessionPool
    {
        /// <summary>
        /// Static, so it is shared by every pool instance and PooledSession ids are unique across
        /// the process.
        /// </summary>
        private static int _sessionCounter;
        /// <summary>
        /// Allows one open-session operation at a time per pool.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Keyed by the combined connector hash from GetHashCode, not by the connector object; an
        /// entry stays after its session is marked expired until a new session replaces it.
        /// </summary>
        private readonly ConcurrentDictionary<int, PooledSession> _poolServerSessions = new ConcurrentDictionary<int, PooledSession>();
        /// <summary>
        /// A session's presence here means it must not be reused; the value is when it was marked,
        /// which CleanupExpiredLocks compares against _ttl.
        /// </summary>
        private readonly ConcurrentDictionary<PooledSession, DateTime> _locks = new ConcurrentDictionary<PooledSession, DateTime>();
        /// <summary>
        /// How long an expiry mark must age before its API client is disposed.
        /// </summary>
        private readonly TimeSpan _ttl = TimeSpan.FromMinutes(1);
        /// <summary>
        /// Idle time after which a cached session is probed with a spaces-list call before it is
        /// returned.
        /// </summary>
        private readonly TimeSpan _lockTimeout = TimeSpan.FromMinutes(1);

        /// <summary>
        /// A null link yields a faulted task rather than a synchronous throw.
        /// </summary>
        public Task<IPooledSession> GetOrOpenSessionAsync(ServerLink serverLink, CancellationToken token)
        {
            if (serverLink is null)
            {
                return Task.FromException<IPooledSession>(new Exception("Server link is null."));
            }
            return GetOrOpenSessionAsync(serverLink.CreateConnector(), token);
        }

        public async Task<IPooledSession> GetOrOpenSessionAsync(MorphServerDataConnector connector, CancellationToken token)
        {
            if (connector is null)
            {
                throw new Exception("Connector is null");
            }

            // Fast path without the semaphore, so it may run while another caller is opening a
            // session.
            var session = await GetExistingSessionAsync(connector, token);
            if (session is not null)
            {
                return session;
            }

            // Awaited before the try, so a cancelled wait never reaches the finally and never
            // releases a slot it does not hold.
            await _semaphore.WaitAsync(token);

            ExtendedMorphServerApiClient apiClient = null;
            try
            {
                // Disposes the clients of sessions marked expired more than _ttl ago; this runs
                // only here, under the semaphore.
                CleanupExpiredLocks();

                var clientConfiguration = new ClientConfiguration
                {
                    ApiUri = connector.EffectiveServerUri,
                    ServerCertificateCustomValidationCallback = SslManager.CreateCertificateValidationCallbackForSdk(connector.AllowedIncorrectCertificateFingerprint)
                };

                apiClient = new ExtendedMorphServerApiClient(clientConfiguration);

                // Throws if the server is not Ready within about 30 seconds, and the catch then
                // disposes the new client.
                await WaitUntilReady(apiClient, token);

                // Another caller may have stored a session while this one waited for the semaphore
                // or the server, so the cache is checked again and the spare client discarded.
                session = await GetExistingSessionAsync(connector, token);
                if (session is not null)
                {
                    apiClient.Dispose();
                    return session;
                }

                var openSessionRequest = new OpenSessionRequest
                {
                    SpaceName = connector.Space,
                    Password = connector.Password
                };

                var apiSession = await apiClient.OpenSessionAsync(openSessionRequest, token);
                var spaceStatus = await apiClient.GetSpaceStatusAsync(apiSession, connector.Space, token);
                var lockedSession = new PooledSession(apiClient, apiSession, connector);

                // If a session already sits under this key, it is marked expired so cleanup
                // disposes its client later, and the new session takes its place; either way the
                // new session is returned.
                return _poolServerSessions.AddOrUpdate(GetHashCode(connector), lockedSession, (_, l) =>
                {
                    CreateOrUpdateLock(l);
                    return lockedSession;
                });
            }
            catch (Exception e)
            {
                // Null when the failure came before the client was built.
                apiClient?.Dispose();
                Loggers.Network.Error(e, "Could not get or open a session for {ServerEndpoint} and space {Space}.", connector.ServerUrl, connector.Space);
                throw;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Polls the server status: Working waits 500 ms before the next poll, Ready ends the loop,
        /// and polling stops once 30 seconds have elapsed. Returns only on Ready; otherwise throws
        /// with the last status code seen.
        /// </summary>
        private async Task WaitUntilReady(ExtendedMorphServerApiClient apiClient, CancellationToken token)
        {
            var stopWatch = Stopwatch.StartNew();
            var status = new ServerStatus();
            do
            {
                status= await apiClient.GetServerStatusAsync(token);
                if (status.StatusCode == ServerStatusCode.Working)
                {
                    await Task.Delay(500, token);
                    continue;
                }
                if (status.StatusCode == ServerStatusCode.Ready)
                {
                    break;
                }
            }
            while (stopWatch.Elapsed < TimeSpan.FromSeconds(30));
            if(status.StatusCode == ServerStatusCode.Ready) return;
            throw new Exception($"Server is working and cannot be reached. Server status code: {status.StatusCode}");
        }

        /// <summary>
        /// Returns the cached session, or null when it must be replaced. That happens when there is
        /// no entry, when it is already marked expired, or when its session is closed or missing
        /// (it is marked now). It also happens when it fails a liveness probe after idling past
        /// _lockTimeout (it is marked and logged). A returned session has LastUsed set to now.
        /// </summary>
        private async Task<IPooledSession> GetExistingSessionAsync(MorphServerDataConnector connector, CancellationToken token)
        {
            if (connector is null)
            {
                return null;
            }
            if (!_poolServerSessions.TryGetValue(GetHashCode(connector), out var serverLock))
            {
                return null;
            }
            if (IsSessionExpired(serverLock))
            {
                return null;
            }
            if (serverLock.Session?.IsClosed ?? true)
            {
                CreateOrUpdateLock(serverLock);
                return null;
            }

            // Example: a session last used at 10:00:00 is probed on a call at 10:01:05 but not on
            // one at 10:00:30.
            if (serverLock.LastUsed + _lockTimeout < DateTime.UtcNow)
            {
                /*
                 * Session can be closed if the server is restarted. We need to check if the session is still alive.
                 */
                try
                {
                    await serverLock.ApiClient.GetSpacesListAsync(token);
                }
                catch (Exception e)
                {
                    CreateOrUpdateLock(serverLock);
                    Loggers.Network.Error(e, "Could not get or open a session for server lock {ServerLock}", serverLock);
                    return null;
                }
            }

            serverLock.LastUsed = DateTime.UtcNow;
            
            return serverLock;
        }

        /// <summary>
        /// Records or refreshes the expiry mark with the current UTC time, restarting its _ttl
        /// countdown.
        /// </summary>
        private void CreateOrUpdateLock(PooledSession sessionLock)
        {
            _locks.AddOrUpdate(sessionLock, DateTime.UtcNow, (_, dateTime) => DateTime.UtcNow);
        }

        /// <summary>
        /// True for any marked session, whatever the age of its mark.
        /// </summary>
        private bool IsSessionExpired(PooledSession sessionLock) => _locks.ContainsKey(sessionLock);

        private void CleanupExpiredLocks()
        {
            var now = DateTime.UtcNow;
            // Snapshots the matching keys first, then removes and disposes each; for example, a
            // mark set at 10:00:00 is purged by an open at 10:01:01.
            foreach (var sessionLock in _locks.Where(s => s.Value + _ttl < now).Select(s => s.Key).ToList())
            {
                _locks.TryRemove(sessionLock, out _);
                sessionLock.ApiClient.Dispose();
            }
        }

        /// <summary>
        /// Combines the four connector fields with multipliers 17, 31 and 19, leaving Space
        /// unweighted; each null field adds 0 and a null connector gives 0. ServerUrl is used here
        /// while the client connects to EffectiveServerUri.
        /// </summary>
        private static int GetHashCode(MorphServerDataConnector connector)
        {
            if (connector is null)
            {
                return 0;
            }
            return (connector.Password?.GetHashCode() * 17 ?? 0) + (connector.ServerUrl?.GetHashCode() * 31 ?? 0) + (connector.AllowedIncorrectCertificateFingerprint?.GetHashCode() * 19 ?? 0) + (connector.Space?.GetHashCode() ?? 0);
        }

        /// <summary>
        /// Mutable only through LastUsed; it does not override equality, so _locks keys it by
        /// reference.
        /// </summary>
        private sealed class PooledSession : IPooledSession
        {
            private readonly int _id;

            public PooledSession(ExtendedMorphServerApiClient apiClient, ApiSession session, MorphServerDataConnector connector)
            {
                ApiClient = apiClient;
                Session = session;
                Connector = connector;
                LastUsed = DateTime.UtcNow;
                // Atomic increment of the shared counter gives each instance a distinct id for
                // logs.
                _id = Interlocked.Increment(ref _sessionCounter);
            }

            public ExtendedMorphServerApiClient ApiClient { get; }

            public ApiSession Session { get; }

            public MorphServerDataConnector Connector { get; }

            public DateTime LastUsed { get; set; }

            /// <summary>
            /// True only when both the client and the session exist and the session is not closed.
            /// </summary>
            public bool IsConnected => ApiClient is not null && Session is not null && !Session.IsClosed;

            /// <summary>
            /// Used in log messages; it shows only whether a password is set, never its value.
            /// </summary>
            public override string ToString()
            {
                if (Connector is null)
                {
                    return string.Format("Session #{0}, last used {1}", _id, LastUsed.ToLocalTime());
                }
                return string.Format("Session #{0} for space '{1}' ({2})", _id, Connector.Space, string.IsNullOrWhiteSpace(Connector.Password) ? "no password" : "with password")
                       + string.Format(" on {0}, last used {1}", Connector.ServerUrl, LastUsed.ToLocalTime());
            }
        }
    }
}
