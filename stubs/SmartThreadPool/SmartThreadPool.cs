// Stand-in for the Amib SmartThreadPool package (Amib.Threading), which NuGet does not serve: only the
// members the engine's task schedulers call (015 Morph.PragmaticTaskScheduler.cs). A pool of at most
// MaxWorkerThreads threads of its own that runs queued work items in order; an idle thread ends after
// the idle timeout and a new one starts when work comes again.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Amib.Threading
{
    /// <summary>The priority a work item is queued with; the schedulers queue every item as Normal.</summary>
    public enum WorkItemPriority
    {
        Normal = 2
    }

    /// <summary>A thread pool of its own, with a bounded number of threads.</summary>
    public class SmartThreadPool : Internal.WorkItemsGroupBase, IDisposable
    {
        private readonly object _sync = new object();
        private readonly Queue<Action> _queue = new Queue<Action>();
        private readonly int _idleTimeout;
        private int _threads;
        private int _idleThreads;
        private bool _disposed;

        /// <param name="idleTimeout">Milliseconds an idle thread waits for work before it ends.</param>
        /// <param name="maxWorkerThreads">The most threads that run work items at one time.</param>
        public SmartThreadPool(int idleTimeout, int maxWorkerThreads)
        {
            if (maxWorkerThreads < 1)
                throw new ArgumentOutOfRangeException(nameof(maxWorkerThreads));
            _idleTimeout = idleTimeout;
            MaxWorkerThreads = maxWorkerThreads;
        }

        public int MaxWorkerThreads { get; }

        /// <summary>The work items queued that no thread has taken yet.</summary>
        public override int WaitingCallbacks
        {
            get { lock (_sync) return _queue.Count; }
        }

        /// <summary>Queues func(arg); it runs on one of the pool's threads.</summary>
        public void QueueWorkItem<T, TResult>(Func<T, TResult> func, T arg, WorkItemPriority priority)
        {
            if (func == null)
                throw new ArgumentNullException(nameof(func));
            lock (_sync)
            {
                if (_disposed)
                    throw new ObjectDisposedException(nameof(SmartThreadPool));
                _queue.Enqueue(() => func(arg));
                // A new thread starts when the idle ones cannot take every waiting item.
                if (_queue.Count > _idleThreads && _threads < MaxWorkerThreads)
                {
                    _threads++;
                    var thread = new Thread(Work) { IsBackground = true, Name = "SmartThreadPool worker" };
                    thread.Start();
                }
                Monitor.Pulse(_sync);
            }
        }

        private void Work()
        {
            while (true)
            {
                Action item;
                lock (_sync)
                {
                    while (_queue.Count == 0)
                    {
                        if (_disposed)
                        {
                            _threads--;
                            return;
                        }
                        _idleThreads++;
                        var signalled = Monitor.Wait(_sync, _idleTimeout);
                        _idleThreads--;
                        if (!signalled && _queue.Count == 0)
                        {
                            _threads--;
                            return;
                        }
                    }
                    item = _queue.Dequeue();
                }
                // A work item's own failure does not end the thread (the scheduler's tasks keep
                // their exceptions in the task).
                try
                {
                    item();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>No new work is taken; the threads end once the queue is empty.</summary>
        public void Dispose()
        {
            lock (_sync)
            {
                _disposed = true;
                Monitor.PulseAll(_sync);
            }
        }
    }

    namespace Internal
    {
        /// <summary>The base the pool's queue length is read through.</summary>
        public abstract class WorkItemsGroupBase
        {
            public abstract int WaitingCallbacks { get; }
        }
    }
}
