// The lock manager behind the exclusive-access step, whose constructor, disposal, requests and worker steps stood
// nowhere: written from the fields and helpers of SynchronizedResourceManager.cs, _ResourceExclusiveLimiter.cs,
// ResourceHelpers.cs and ResourceHelpers.Closures.cs. A request to take or give back a named resource is queued per name
// (one request per owner); the one worker thread serves the queues, since a named mutex is released by the thread
// that took it. A resource held by another owner of this process, or by another process (its named mutex), keeps
// its takers waiting in arrival order until it is given back; a request whose token is cancelled leaves the queue.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FieldProfiling;

namespace Morph.DataServices
{
    public partial class SynchronizedResourceManager
    {
        internal SynchronizedResourceManager(TimeSpan workerInterval, int idleCyclesThreshold, int cleanupAfterCycles)
        {
            this.workerInterval = workerInterval;
            this.idleCyclesThreshold = idleCyclesThreshold;
            this.cleanupAfterCycles = cleanupAfterCycles;
            lockObject = new object();
        }

        /// <summary>
        /// Takes the named resource for the owner (compared by reference), waiting while another owner holds it:
        /// Acquired, AlreadyAcquired when the owner holds it already, AcquiredAbandoned when its last holder ended
        /// without giving it back. A cancelled token ends the wait as a cancelled task.
        /// </summary>
        public Task<AcquireExclusiveAccessResult> AcquireExclusiveAccess(string resource, object owner, CancellationToken token) =>
            Worker().Enqueue(Worker().acquireQueues, resource, owner, token);

        /// <summary>
        /// Gives the named resource back: Released, WasNotAcquired when nobody holds it, AcquiredByDifferentOwner.
        /// </summary>
        public Task<ReleaseExclusiveAccessResult> ReleaseExclusiveAccess(string resource, object owner) =>
            Worker().Enqueue(Worker().releaseQueues, resource, owner, CancellationToken.None);

        // The worker starts with the first request.
        private ResourceWorker Worker()
        {
            lock (lockObject)
            {
                if (worker == null)
                {
                    worker = new ResourceWorker(workerInterval, idleCyclesThreshold, cleanupAfterCycles);
                    worker.Start();
                }
                return worker;
            }
        }

        public void Dispose()
        {
            lock (lockObject)
            {
                if (worker != null)
                {
                    ((IDisposable)worker).Dispose();
                    worker = null;
                }
            }
        }
    }

    public partial class ResourceWorker
    {
        internal ResourceWorker(TimeSpan workerInterval, int idleCyclesThreshold, int cleanupAfterCycles)
        {
            this.workerInterval = workerInterval;
            this.idleCyclesThreshold = idleCyclesThreshold;
            this.cleanupAfterCycles = cleanupAfterCycles;
            startLockObject = new object();
            acquireQueues = new Dictionary<string, ResourceQueue<AcquireExclusiveAccessResult>>();
            releaseQueues = new Dictionary<string, ResourceQueue<ReleaseExclusiveAccessResult>>();
            resourceOwners = new ConcurrentDictionary<string, ResourceInfo>();
        }

        internal Task<AccessResult> Enqueue<AccessResult>(Dictionary<string, ResourceQueue<AccessResult>> queues, string resource, object owner, CancellationToken token)
        {
            Task<AccessResult> task;
            lock (queues)
            {
                if (!queues.TryGetValue(resource, out ResourceQueue<AccessResult> queue))
                {
                    queue = new ResourceQueue<AccessResult> { queueName = resource };
                    queues.Add(resource, queue);
                }
                task = queue.Add(owner, token);
            }
            lock (startLockObject)
            {
                Monitor.PulseAll(startLockObject);
            }
            return task;
        }

        // One cycle every interval (sooner when a request comes): the releases, then the takers; after the idle
        // cycles threshold with nothing waiting, and every cleanup cycles, the empty queues and the free resources go.
        internal void RunLoop()
        {
            int idleCycles = 0;
            int cycles = 0;
            while (!finishing)
            {
                bool waiting = Serve(releaseQueues, ServeReleases) | Serve(acquireQueues, ServeAcquires);
                idleCycles = waiting ? 0 : idleCycles + 1;
                cycles++;
                if (idleCycles == idleCyclesThreshold || cycles % cleanupAfterCycles == 0)
                {
                    CleanupAll(acquireQueues, releaseQueues, resourceOwners);
                }
                lock (startLockObject)
                {
                    Monitor.Wait(startLockObject, workerInterval);
                }
            }
        }

        private static bool Serve<AccessResult>(Dictionary<string, ResourceQueue<AccessResult>> queues, Func<ResourceQueue<AccessResult>, bool> serve)
        {
            ResourceQueue<AccessResult>[] current;
            lock (queues)
            {
                current = queues.Values.ToArray();
            }
            bool waiting = false;
            foreach (ResourceQueue<AccessResult> queue in current)
            {
                lock (queue.lockObject)
                {
                    waiting |= serve(queue);
                }
            }
            return waiting;
        }

        private bool ServeReleases(ResourceQueue<ReleaseExclusiveAccessResult> queue)
        {
            while (queue.queue.Count > 0)
            {
                Candidate<ReleaseExclusiveAccessResult> candidate = queue.Take();
                try
                {
                    candidate.CompletionSource.TrySetResult(resourceOwners.TryGetValue(queue.queueName, out ResourceInfo info)
                        ? info.TryRelease(candidate.Payload)
                        : ReleaseExclusiveAccessResult.WasNotAcquired);
                }
                catch (Exception ex)
                {
                    candidate.CompletionSource.TrySetException(ex);
                }
            }
            return false;
        }

        // Takers are served in arrival order; the first that cannot have the resource yet keeps the rest waiting.
        private bool ServeAcquires(ResourceQueue<AcquireExclusiveAccessResult> queue)
        {
            queue.DropCancelled();
            while (queue.queue.Count > 0)
            {
                Candidate<AcquireExclusiveAccessResult> candidate = queue.queue.Peek();
                AcquireExclusiveAccessResult result;
                try
                {
                    ResourceInfo info = resourceOwners.GetOrAdd(queue.queueName, OpenResource);
                    if (info.IsOwnedBy(candidate.Payload))
                    {
                        result = AcquireExclusiveAccessResult.AlreadyAcquired;
                    }
                    else if (info.IsHeld())
                    {
                        return true;
                    }
                    else
                    {
                        try
                        {
                            if (!info.mutex.WaitOne(0))
                            {
                                return true;
                            }
                            result = AcquireExclusiveAccessResult.Acquired;
                        }
                        catch (AbandonedMutexException)
                        {
                            result = AcquireExclusiveAccessResult.AcquiredAbandoned;
                        }
                        info.owner = candidate.Payload;
                    }
                }
                catch (Exception ex)
                {
                    queue.Take().CompletionSource.TrySetException(ex);
                    continue;
                }
                queue.Take().CompletionSource.TrySetResult(result);
            }
            return false;
        }

        private static ResourceInfo OpenResource(string resource)
        {
            var info = new ResourceInfo();
            info.mutex = new Mutex(false, resource, out info.createdNew);
            return info;
        }

        // The queues nothing waits in.
        internal void RemoveEmptyQueues<TKey, AccessResult>(Dictionary<TKey, ResourceQueue<AccessResult>> queues)
        {
            lock (queues)
            {
                foreach (TKey key in queues.Where(entry => entry.Value.IsEmpty()).Select(entry => entry.Key).ToArray())
                {
                    queues.Remove(key);
                }
            }
        }

        internal void FailQueues<AccessResult>(Exception error, Dictionary<string, ResourceQueue<AccessResult>> queues)
        {
            lock (queues)
            {
                var setter = new ResourceHelpers.QueueExceptionSetter<AccessResult>(error);
                foreach (KeyValuePair<string, ResourceQueue<AccessResult>> entry in queues)
                {
                    setter.Invoke(entry);
                }
            }
        }
    }

    internal sealed partial class ResourceQueue<AccessResult>
    {
        // The request of an owner already waiting here is the one it gets again.
        internal Task<AccessResult> Add(object owner, CancellationToken token)
        {
            lock (lockObject)
            {
                if (candidatesInQueue.TryGetValue(owner, out Candidate<AccessResult> waiting))
                {
                    return waiting.CompletionSource.Task;
                }
                var candidate = new Candidate<AccessResult>(owner, new TaskCompletionSource<AccessResult>(TaskCreationOptions.RunContinuationsAsynchronously), token);
                queue.Enqueue(candidate);
                candidatesInQueue.Add(owner, candidate);
                return candidate.CompletionSource.Task;
            }
        }

        internal Candidate<AccessResult> Take()
        {
            Candidate<AccessResult> candidate = queue.Dequeue();
            new ResourceHelpers.CandidateRemover<AccessResult>(this).Invoke(candidate.Payload);
            return candidate;
        }

        internal void DropCancelled()
        {
            Candidate<AccessResult>[] cancelled = queue.Where(ResourceHelpers.CancelledTokenPredicate<AccessResult>.Instance.Invoke).ToArray();
            if (cancelled.Length == 0)
            {
                return;
            }
            var cancelledObjects = new HashSet<object>(cancelled.Select(candidate => candidate.Payload));
            queue = new Queue<Candidate<AccessResult>>(queue.Where(new ResourceHelpers.CancelledCandidateFilter<AccessResult>(cancelledObjects).Invoke));
            foreach (Candidate<AccessResult> candidate in cancelled)
            {
                new ResourceHelpers.CandidateRemover<AccessResult>(this).Invoke(candidate.Payload);
                candidate.CompletionSource.TrySetCanceled(candidate.CancellationSignal);
            }
        }

        // Every waiting request fails with the error.
        internal void FailAll(Exception error)
        {
            lock (lockObject)
            {
                var failer = new ResourceHelpers.CandidateFailer<AccessResult>(error);
                foreach (Candidate<AccessResult> candidate in queue)
                {
                    failer.Invoke(candidate);
                }
                queue.Clear();
                candidatesInQueue.Clear();
            }
        }
    }
}

namespace FieldProfiling
{
    using System.Collections.Generic;
    using Morph.DataServices;

    internal static partial class ResourceHelpers
    {
        /// <summary>The worker thread's body: the cycles of its worker until it is disposed.</summary>
        internal sealed class WorkerLoop
        {
            private readonly ResourceWorker worker;

            internal WorkerLoop(ResourceWorker worker) => this.worker = worker;

            internal void Run() => worker.RunLoop();
        }

        internal sealed partial class ResourceInfoPredicate
        {
            /// <summary>A resource nobody holds, which the cleanup removes.</summary>
            public override bool Invoke(KeyValuePair<string, ResourceInfo> entry) => !entry.Value.IsHeld();
        }
    }
}
