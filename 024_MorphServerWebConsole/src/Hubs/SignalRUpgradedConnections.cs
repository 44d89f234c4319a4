/*
 * Keeps a thread-safe map from connection ID to the upgraded features of that connection.
 */
using System.Collections.Concurrent;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.WebConsole.Hubs {
    public class SignalRUpgradedConnections : ISignalRUpgradedConnections {
        private readonly ConcurrentDictionary<string, SignalRUpgradedFeatures> _connectionToUpgraded = new();

        public void Remove(string connectionId) {
            _connectionToUpgraded.TryRemove(connectionId, out _);
        }

        /// <summary>
        /// Returns false and keeps the existing entry when the ID is already present.
        /// </summary>
        public bool TryAdd(string connectionId, SignalRUpgradedFeatures data) {
            return _connectionToUpgraded.TryAdd(connectionId, data);
        }

        /// <summary>
        /// Unknown or removed connections read as SignalRUpgradedFeatures.None, never as null.
        /// </summary>
        public SignalRUpgradedFeatures GetValueOrDefault(string connectionId) {
            return _connectionToUpgraded.TryGetValue(connectionId, out var value) ? value : SignalRUpgradedFeatures.None;
        }
    }
}
