/*
 * Keeps recent log lines in memory for each job, with one CircularBuffer per job id that is
 * created on the first Add for that job. Add and GetContentForJobSince both lock on the job's
 * buffer itself. Creating or clearing buffers across all jobs goes through a shared lock object. A
 * single shared instance is reached through Instance.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.BusinessLogic.Cache
{
    public class JobsLogCache
    {
        private readonly int EachJobCapacity = 1000;

        private readonly ConcurrentDictionary<Guid, CircularBuffer<JobLogCachedItem>> _jobsLogDictionary = new ConcurrentDictionary<Guid, CircularBuffer<JobLogCachedItem>>();
        private readonly object _lock = new object();
        private static readonly Lazy<JobsLogCache> _instance = new Lazy<JobsLogCache>(() => new JobsLogCache());

        public static JobsLogCache Instance => _instance.Value;

        public void ClearAll()
        {
            lock (_lock)
                _jobsLogDictionary.Clear();
        }

        public void ClearForJob(Guid jobId)
        {
            _jobsLogDictionary.TryRemove(jobId, out _);
        }

        public string[] GetContentForJobSince(Guid jobId, int eventId, DateTime timestamp)
        {
            if (!_jobsLogDictionary.TryGetValue(jobId, out CircularBuffer<JobLogCachedItem> cb))
                return new string[0];

            // Locking the buffer matches Add, so a read never overlaps a PushBack. The eventId
            // test is strict and the timestamp test is inclusive: with stored ids 5, 6 and 7 and
            // eventId 6, only id 7 is returned, and only if its timestamp qualifies.
            lock (cb)
                return cb
                .Where(x => x != null && x.EventId > eventId && x.Timestamp >= timestamp)
                .Select(x => x.Content)
                .ToArray();
        }

        public void Add(Guid jobId, int eventId, DateTime timestamp, string content)
        {
            try
            {
                if (!_jobsLogDictionary.ContainsKey(jobId))
                {
                    // The second ContainsKey check, made under the lock, means two threads logging
                    // the first line of a new job create only one buffer.
                    lock (_lock)
                    {
                        if (!_jobsLogDictionary.ContainsKey(jobId))
                        {
                            _jobsLogDictionary.TryAdd(jobId, new CircularBuffer<JobLogCachedItem>(EachJobCapacity));
                        }
                    }
                }
                _jobsLogDictionary.TryGetValue(jobId, out CircularBuffer<JobLogCachedItem> cb);
                // The buffer can be gone if ClearForJob or ClearAll ran between its creation and
                // this lookup; the line is then dropped.
                if (cb != null)
                    lock (cb)
                        cb.PushBack(new JobLogCachedItem() { Content = content, EventId = eventId, Timestamp = timestamp });
            }
            catch (Exception) { }
        }

        public class JobLogCachedItem
        {
            public DateTime Timestamp { get; set; }
            public int EventId { get; set; }
            public string Content { get; set; }
        }
    }
}
