/*
 * Holds recent server log lines in one in-memory CircularBuffer shared through Instance, and each
 * item carries an event id and a timestamp. Add, GetContentSince and ClearAll all take the same
 * lock, so a reader sees the buffer either before or after a change.
 */
using System;
using System.Linq;
using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.BusinessLogic.Cache
{
    public class ServerLogCache
    {
        private static readonly Lazy<ServerLogCache> _instance = new Lazy<ServerLogCache>(() => new ServerLogCache());

        const int _capacity = 1000;

        private CircularBuffer<ServerLogCacheItem> _buf = new CircularBuffer<ServerLogCacheItem>(_capacity);
        private readonly object _lock = new object();
        public static ServerLogCache Instance => _instance.Value;

        public void ClearAll()
        {
            // Clearing swaps in a new empty buffer instead of emptying the old one, which is why
            // _buf is not readonly.
            lock (_lock)
                _buf = new CircularBuffer<ServerLogCacheItem>(_capacity);
        }

        public string[] GetContentSince(int eventId, DateTime timestamp)
        {
            // Returns lines whose EventId is greater than eventId and whose Timestamp is at or
            // after timestamp; null slots are skipped.
            lock (_lock)
                return _buf
                    .Where(x => x != null && x.EventId > eventId && x.Timestamp >= timestamp)
                    .Select(x => x.Content)
                    .ToArray();
        }

        public void Add(int eventId, DateTime timestamp, string content)
        {
            try
            {
                lock (_lock)
                    _buf.PushBack(new ServerLogCacheItem() { Content = content, EventId = eventId, Timestamp = timestamp });
            }
            catch (Exception) { }
        }

        public class ServerLogCacheItem
        {
            public DateTime Timestamp { get; set; }
            public int EventId { get; set; }
            public string Content { get; set; }
        }
    }
}
