using System;
using System.Collections.Generic;
using Morph.DataDrivers.Util;
using Morph.Server.BusinessLogic.Boards.Metric;

namespace Morph.Server.BusinessLogic.Services.Boards;

/// <summary>
/// Tracks connections of signalR connections to boards.
/// Allows to find subscriptions related to a given entity
/// </summary>
public class BoardEntitySubscriptionTracker
{
    /// <summary>
    /// Shortcut to build a map for subscription
    /// </summary>
    /// <param name="boardSubscriptionId"></param>
    /// <returns></returns>
    public Subscription Subscribe(BoardSubscriptionId boardSubscriptionId)
    {
        // Each call returns an independent handle over the shared map, so every board subscription
        // can roll back only the entries it added itself.
        return new Subscription(_entityToSubscriptionsMap, boardSubscriptionId);
    }

    /// <summary>
    /// Lookup the subscriptions by metric id
    /// </summary>
    /// <param name="metricEntityId"></param>
    /// <returns></returns>
    public IEnumerable<BoardSubscriptionId> GetSubscriptionsForMetricId(Guid metricEntityId)
    {
        // Lookup goes by value equality on the key, so a freshly built MetricById with the same
        // Guid finds entries added by any subscription.
        return _entityToSubscriptionsMap.GetValues(new EntityKey.MetricById(metricEntityId));
    }

    /// <summary>
    /// Returns subscriptions for a given shared memory id
    /// </summary>
    /// <param name="keyPath"></param>
    /// <returns></returns>
    public IEnumerable<BoardSubscriptionId> GetSubscriptionsForSharedMemoryKey(string keyPath)
    {
        // Matching on the path is an exact, case-sensitive string comparison, since the key
        // equality uses string ==.
        return _entityToSubscriptionsMap.GetValues(new EntityKey.MetricBySharedMemoryPath(keyPath));
    }

    /// multi value map that points entities to subscription ids
    private readonly ConcurrentMultiValueDictionary<EntityKey, BoardSubscriptionId> _entityToSubscriptionsMap = new();

    /// <summary>
    /// Abstract base for entity term variants
    /// </summary>
    public abstract class EntityKey
    {
        /// <summary>
        /// Keys are only ever built through the nested variants; a MetricById and a
        /// MetricBySharedMemoryPath never compare equal, even for related entities.
        /// </summary>
        protected EntityKey() { }
        /// <summary>
        /// Metric item by catalog entity id key
        /// </summary>
        public class MetricById(Guid id) : EntityKey
        {
            public Guid Id { get; } = id;

            /// <summary>
            /// Equals and GetHashCode must stay consistent, because the multi-value map uses these
            /// keys for hashing and lookup.
            /// </summary>
            public override bool Equals(object o)
            {
                return o is MetricById other && Id == other.Id;
            }

            protected bool Equals(MetricById other)
            {
                return Id.Equals(other.Id);
            }

            public override int GetHashCode()
            {
                return Id.GetHashCode();
            }
        }

        /// <summary>
        /// Metric by shared memory key
        /// </summary>
        public class MetricBySharedMemoryPath(string key) : EntityKey
        {
            /// <summary>
            /// A null path is rejected here so that GetHashCode on Key can never throw later inside
            /// the map.
            /// </summary>
            public string Key { get; } = key ?? throw new ArgumentNullException(nameof(key));

            public override bool Equals(object o)
            {
                return o is MetricBySharedMemoryPath other && Key == other.Key;
            }

            protected bool Equals(MetricBySharedMemoryPath other)
            {
                return Key == other.Key;
            }

            public override int GetHashCode()
            {
                return Key.GetHashCode();
            }
        }
    }

    /// <summary>
    /// Arranges a subscription through which one can update the subscription
    /// map of boards to subscription IDs. Call Dispose to rollback this subscription
    /// </summary>
    public class Subscription : IDisposable
    {
        /// <summary>
        /// inits a new item
        /// </summary>
        /// <param name="map"></param>
        /// <param name="boardSubscriptionId"></param>
        public Subscription(ConcurrentMultiValueDictionary<EntityKey, BoardSubscriptionId> map, BoardSubscriptionId boardSubscriptionId)
        {
            _map = map;
            _boardSubscriptionId = boardSubscriptionId;
            // Records every key added to the map, so Dispose removes exactly these pairs and no
            // others.
            _toDelete = [];
        }

        private readonly List<EntityKey> _toDelete;
        private readonly ConcurrentMultiValueDictionary<EntityKey, BoardSubscriptionId> _map;
        private readonly BoardSubscriptionId _boardSubscriptionId;


        /// <summary>
        /// Includes metric catalog item Id
        /// </summary>
        /// <param name="item"></param>
        /// <param name="sharedMemoryKey">Optional shared memory key</param>
        public void AddMetricById(MetricSectionItem item, string? sharedMemoryKey)
        {
            // A metric item without a catalog id cannot be keyed, so it fails before anything is
            // added and nothing needs rolling back.
            var catalogId = item.CatalogItemId ?? throw new ArgumentNullException(nameof(item.CatalogItemId));
            _map.Add(new EntityKey.MetricById(catalogId), _boardSubscriptionId);
            // The key is recorded right after the add, so a failure partway through still leaves
            // every added entry listed for removal.
            _toDelete.Add(new EntityKey.MetricById(catalogId));

            // With a shared memory key, the same subscription is also reachable by that path, so
            // updates arriving by either route find it.
            if (sharedMemoryKey != null)
            {
                _map.Add(new EntityKey.MetricBySharedMemoryPath(sharedMemoryKey), _boardSubscriptionId);
                _toDelete.Add(new EntityKey.MetricBySharedMemoryPath(sharedMemoryKey));
            }
        }

        /// <summary>
        /// Registers a shared memory section item as part of the subscription
        /// </summary>
        /// <param name="item"></param>
        public void AddMetricBySharedMemoryPath(SharedMemorySectionItem item)
        {
            _map.Add(new EntityKey.MetricBySharedMemoryPath(item.SharedMemoryKey), _boardSubscriptionId);
            _toDelete.Add(new EntityKey.MetricBySharedMemoryPath(item.SharedMemoryKey));
        }

        private bool _disposed;

        public void Dispose()
        {
            // A second Dispose is a no-op, so the owner may dispose both on rebuild and on
            // teardown without double removal.
            if (_disposed)
                return;

            _disposed = true;
            // Removal is per key and subscription id, so other subscriptions registered under the
            // same key stay in the map.
            foreach (var item in _toDelete)
                _map.TryRemove(item, _boardSubscriptionId);
        }
    }
}

/// <summary>
/// A Strongly typed wrapper around the subscription id
/// </summary>
public readonly struct BoardSubscriptionId
{
    public string SubscriptionId { get; }

    private BoardSubscriptionId(string subscriptionId)
    {
        SubscriptionId = subscriptionId;
    }

    /// <summary>
    /// Takes a protocol string and constructs a subscription id out of it
    /// </summary>
    /// <param name="connectionId"></param>
    /// <returns></returns>
    public static BoardSubscriptionId FromSignalRConnectionId(string connectionId)
    {
        // The connection id is used as is; two subscriptions from the same connection get equal
        // ids.
        return new BoardSubscriptionId(connectionId);
    }

    public override string ToString()
    {
        return SubscriptionId;
    }
}
