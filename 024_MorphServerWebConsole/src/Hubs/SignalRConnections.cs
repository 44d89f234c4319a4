using System.Collections.Concurrent;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.Hubs {
    /// <summary>
    /// Maintains a thread-safe mapping from SignalR connection IDs to user sessions.
    /// </summary>
    public class SignalRConnections : ISignalRConnections {
        /// <summary>
        /// Keyed by connection ID; a session can own several connections, so lookups by session
        /// scan all entries.
        /// </summary>
        private readonly ConcurrentDictionary<string, (string username, UserSessionId sessionId)> _connectionToSessionKey = new();
        private readonly ConcurrentDictionary<string, Action> _aborters = new();

        /// <summary>
        /// Removes a connection mapping by connection ID.
        /// </summary>
        public void Remove(string connectionId) {
            // Both maps are cleared together so a closed connection leaves no stale abort callback
            // behind.
            _connectionToSessionKey.TryRemove(connectionId, out _);
            _aborters.TryRemove(connectionId, out _);
        }

        /// <summary>
        /// Attempts to add a new connection mapping.
        /// </summary>
        public bool TryAdd(string connectionId, (string username, UserSessionId sessionId) data) {
            // Returns false and keeps the existing mapping if the connection ID is already
            // registered.
            return _connectionToSessionKey.TryAdd(connectionId, data);
        }

        /// <summary>
        /// Attempts to retrieve a connection mapping.
        /// </summary>
        public bool TryGetValue(string connectionId, out (string username, UserSessionId sessionId) data) {
            return _connectionToSessionKey.TryGetValue(connectionId, out data);
        }

        /// <summary>
        /// Gets all connection IDs that belong to the specified session.
        /// </summary>
        /// <param name="userSessionId">User session identifier.</param>
        /// <returns>Array of connection ids for the session.</returns>
        public string[] GetConnectionsBySessionId(UserSessionId userSessionId) {
            // Linear scan over a point-in-time enumeration; connections added concurrently may be
            // missed, and an unknown session yields an empty array.
            return _connectionToSessionKey
                .Where(x => x.Value.sessionId.Equals(userSessionId))
                .Select(x => x.Key)
                .ToArray();
        }

        /// <summary>
        /// Blank IDs and null callbacks are ignored silently; a second registration for the same ID
        /// replaces the first.
        /// </summary>
        public void RegisterAbort(string connectionId, Action abort) {
            if (string.IsNullOrWhiteSpace(connectionId) || abort == null) {
                return;
            }

            // Stored independently of the session map, so an abort can exist for a connection
            // without a session entry.
            _aborters[connectionId] = abort;
        }

        public bool TryAbort(string connectionId) {
            if (string.IsNullOrWhiteSpace(connectionId)) {
                return false;
            }

            if (!_aborters.TryGetValue(connectionId, out var abort)) {
                return false;
            }

            // Any exception from the callback is swallowed and reported as false, so callers from
            // background tasks never fault.
            try {
                abort();
                return true;
            } catch {
                return false;
            }
        }
    }
}
