/*
 * Keeps one concurrent map from entity keys (metric id, state id or shared memory path) to the
 * board listeners that want change notifications for them. Each listener gets a route from
 * CreateRoute that shares this map. The route's Add methods register the listener under a key and
 * record that key, and disposing the route removes the listener from each recorded key. The lookup
 * methods read the same map, so they reflect whatever the live routes have added.
 */
using Morph.DataDrivers.Util;
using Morph.Server.BusinessLogic.Boards.Metric;

namespace Morph.Server.BusinessLogic.Services.Boards;

public class BoardEntityNotificationsRouter
{
    /// <summary>
    /// Creates an entity notification route for the provided board listener.
    /// The route subscribes the listener to metrics, states and shared memory keys
    /// and removes these subscriptions when it is disposed.
    /// </summary>
    /// <param name="boardListenerId">The board listener id.</param>
    /// <returns>An entity notification route for the provided board listener.</returns>
    public EntityNotificationRoute CreateRoute(BoardListenerId boardListenerId)
    {
        return new EntityNotificationRoute(_entityToSubscriptionsMap, boardListenerId);
    }

    /// <summary>
    /// For the provided metric id, returns the board listeners subscribed to changes in the metric.
    /// </summary>
    /// <param name="metricEntityId">The metric entity id.</param>
    /// <returns>The subscribed board listeners.</returns>
    public IEnumerable<BoardListenerId> GetSubscriptionsForMetricId(Guid metricEntityId)
    {
        return _entityToSubscriptionsMap.GetValues(new EntityKey.MetricById(metricEntityId));
    }
    
    /// <summary>
    /// For the provided state id, returns the board listeners subscribed to changes in the state.
    /// </summary>
    /// <param name="stateEntityId">The state entity id.</param>
    /// <returns>The subscribed board listeners.</returns>
    public IEnumerable<BoardListenerId> GetSubscriptionsForStateId(Guid stateEntityId)
    {
        return _entityToSubscriptionsMap.GetValues(new EntityKey.StateById(stateEntityId));
    }
    
    /// <summary>
    /// For the provided shared memory key, returns the board listeners subscribed to
    /// changes of the value stored under that key.
    /// </summary>
    /// <param name="keyPath">The key path.</param>
    /// <returns>The subscribed board listeners.</returns>
    public IEnumerable<BoardListenerId> GetSubscriptionsForSharedMemoryKey(string keyPath)
    {
        return _entityToSubscriptionsMap.GetValues(new EntityKey.BySharedMemoryPath(keyPath));
    }
    
    /// <summary>
    /// There is one instance per router, and it is handed by reference to every route, so all
    /// routes write into it.
    /// </summary>
    private readonly ConcurrentMultiValueDictionary<EntityKey, BoardListenerId> _entityToSubscriptionsMap =
        new ConcurrentMultiValueDictionary<EntityKey, BoardListenerId>();


    /// <summary>
    /// Subclasses compare by value, so a fresh key built for a lookup or a removal matches one
    /// added earlier. The type is part of equality: MetricById(g) and StateById(g) with the same
    /// Guid g have equal hash codes but are different keys.
    /// </summary>
    public abstract class EntityKey
    {
        /// <summary>
        /// Protected, so keys come only from the nested subclasses below.
        /// </summary>
        protected EntityKey()
        {
        }
        
        public class MetricById : EntityKey
        {
            public MetricById(Guid id)
            {
                Id = id;
            }

            public Guid Id { get; }
            
            public override bool Equals(object? o)
            {
                return o is MetricById a && Id == a.Id;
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
        
        public class BySharedMemoryPath : EntityKey
        {
            public BySharedMemoryPath(string key)
            {
                // A null key is rejected here because GetHashCode calls Key.GetHashCode.
                Key = key ?? throw new ArgumentNullException(nameof(key));
            }

            public string Key { get; }
            
            public override bool Equals(object? o)
            {
                // String == is an ordinal, case-sensitive comparison, so "a.b" and "A.B" are
                // different keys.
                return o is BySharedMemoryPath a && Key == a.Key;
            }

            protected bool Equals(BySharedMemoryPath other)
            {
                return Key == other.Key;
            }

            public override int GetHashCode()
            {
                return Key.GetHashCode();
            }
        }
        
        public class StateById : EntityKey
        {
            public StateById(Guid id)
            {
                Id = id;
            }

            public Guid Id { get; }
            
            public override bool Equals(object? o)
            {
                return o is StateById a && Id == a.Id;
            }

            protected bool Equals(StateById other)
            {
                return Id.Equals(other.Id);
            }

            public override int GetHashCode()
            {
                return Id.GetHashCode();
            }
        }
    }
    
    public class EntityNotificationRoute : IDisposable
    {
        public EntityNotificationRoute(ConcurrentMultiValueDictionary<EntityKey, BoardListenerId> map, BoardListenerId boardListenerId)
        {
            _entityToSubscriptionsMap = map;
            _boardListenerId = boardListenerId;
            // This records every key this route added, in order, including repeats, so that
            // Dispose can undo each one.
            _toDelete = new List<EntityKey>();
        }


        public void AddMetricById(MetricSectionItem item, string? sharedMemoryKey)
        {
            // The check comes before any change to the map, so an item without an id leaves no
            // partial subscription.
            if (item.CatalogItemId == null)
                throw new ArgumentNullException(nameof(item.CatalogItemId));

            var id = (Guid)item.CatalogItemId;
            
            _entityToSubscriptionsMap.Add(new EntityKey.MetricById(id), _boardListenerId);
            _toDelete.Add(new EntityKey.MetricById(id));
            
            // When a shared memory key is given, the listener is also found through
            // GetSubscriptionsForSharedMemoryKey, not only through GetSubscriptionsForMetricId.
            if (sharedMemoryKey != null)
            {
                _entityToSubscriptionsMap.Add(new EntityKey.BySharedMemoryPath(sharedMemoryKey), _boardListenerId);
                _toDelete.Add(new EntityKey.BySharedMemoryPath(sharedMemoryKey));
            }
        }
        
        public void AddMetricBySharedMemoryPath(SharedMemorySectionItem item)
        {
            // If SharedMemoryKey is null, the BySharedMemoryPath constructor throws
            // ArgumentNullException before the map is touched.
            _entityToSubscriptionsMap.Add(new EntityKey.BySharedMemoryPath(item.SharedMemoryKey), _boardListenerId);
            _toDelete.Add(new EntityKey.BySharedMemoryPath(item.SharedMemoryKey));
        }
        
        public void AddStateById(StateSectionItem item, string? sharedMemoryKey)
        {
            if (item.CatalogItemId == null)
                throw new ArgumentNullException(nameof(item.CatalogItemId));

            var id = (Guid)item.CatalogItemId;
            
            _entityToSubscriptionsMap.Add(new EntityKey.StateById(id), _boardListenerId);
            _toDelete.Add(new EntityKey.StateById(id));
            
            if (sharedMemoryKey != null)
            {
                _entityToSubscriptionsMap.Add(new EntityKey.BySharedMemoryPath(sharedMemoryKey), _boardListenerId);
                _toDelete.Add(new EntityKey.BySharedMemoryPath(sharedMemoryKey));
            }
        }
        
        public void AddStateBySharedMemoryPath(SharedMemoryStateSectionItem item)
        {
            // If SharedMemoryKey is null, the key constructor throws before the map is touched,
            // just as in the metric case.
            _entityToSubscriptionsMap.Add(new EntityKey.BySharedMemoryPath(item.SharedMemoryKey), _boardListenerId);
            _toDelete.Add(new EntityKey.BySharedMemoryPath(item.SharedMemoryKey));
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            // The flag is set before the loop, so a second Dispose call does nothing.
            _disposed = true;
            
            // A repeated key gets one TryRemove per entry. For example, the same path added
            // through AddMetricById and AddStateById is removed twice for this listener.
            foreach (var item in _toDelete)
            {
                _entityToSubscriptionsMap.TryRemove(item, _boardListenerId);
            }
        }

        private ConcurrentMultiValueDictionary<EntityKey, BoardListenerId> _entityToSubscriptionsMap;
        private BoardListenerId _boardListenerId;
        private readonly List<EntityKey> _toDelete;
        private bool _disposed = false;
    }
}
