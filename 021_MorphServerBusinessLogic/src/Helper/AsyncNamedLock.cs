using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Helper
{
    // Remarks:
    // SemaphoreSlim performs better than Monitor or Mutex when the wait time is expected to be small. It causes less context switching and waits on the ManualResetEvents. It doesn’t support inter-process synchronization. Monitor or Mutex are better for coarse-grained synchronization.

    // docs to helper classes:
    // https://github.com/Cysharp/AsyncUniRx/blob/master/Sources/AsyncLock.cs
    // https://blogs.msdn.microsoft.com/pfxteam/2012/02/12/building-async-coordination-primitives-part-6-asynclock/
    // https://github.com/dotnet/runtime/issues/18766

    public sealed class AsyncNamedLock<TObject>
    {
        /// <summary>
        /// Static, so every instance with the same TObject shares one table; a key locked through
        /// one instance blocks through another.
        /// </summary>
        private static readonly Dictionary<TObject, RefCounted<SemaphoreSlim>> SemaphoreSlims = new Dictionary<TObject, RefCounted<SemaphoreSlim>>();

        /// <summary>
        /// Counts this caller as a holder or waiter before it waits, so a release by the current
        /// holder cannot drop the entry under it.
        /// </summary>
        private SemaphoreSlim GetOrCreate(TObject key)
        {
            RefCounted<SemaphoreSlim> item;
            lock (SemaphoreSlims)
            {
                if (SemaphoreSlims.TryGetValue(key, out item))
                {
                    ++item.RefCount;
                }
                else
                {
                    // A one-slot semaphore gives mutual exclusion per key; the creator starts with
                    // a count of one.
                    item = new RefCounted<SemaphoreSlim>(new SemaphoreSlim(initialCount: 1, maxCount: 1));
                    SemaphoreSlims[key] = item;
                }
            }

            return item.Value;
        }

        /// <summary>
        /// Dispose the result exactly once per successful wait; each Dispose drops one count and
        /// releases the semaphore once.
        /// </summary>
        public IDisposable Lock(TObject key)
        {
            GetOrCreate(key).Wait();
            return new Releaser(key);
        }

        public async Task<IDisposable> LockAsync(TObject key, CancellationToken cancellationToken = default(CancellationToken))
        {
            // If cancelled, no Releaser is returned, so the count taken in GetOrCreate is given
            // back here without releasing the semaphore.
            SemaphoreSlim semaphore = GetOrCreate(key);
            try
            {
                await semaphore.WaitAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch
            {
                lock (SemaphoreSlims)
                {
                    RefCounted<SemaphoreSlim> item = SemaphoreSlims[key];
                    --item.RefCount;
                    if (item.RefCount == 0)
                    {
                        SemaphoreSlims.Remove(key);
                    }
                }

                throw;
            }

            return new Releaser(key);
        }

        /// <summary>
        /// Semaphore plus the number of callers holding or waiting on it; guarded by the lock on
        /// the table.
        /// </summary>
        private sealed class RefCounted<T>
        {
            public RefCounted(T value)
            {
                RefCount = 1;
                Value = value;
            }

            public int RefCount { get; set; }
            public T Value { get; private set; }
        }

        private sealed class Releaser : IDisposable
        {
            private readonly TObject _key;

            public Releaser(TObject key)
            {
                _key = key;
            }

            public void Dispose()
            {
                RefCounted<SemaphoreSlim> item;
                lock (SemaphoreSlims)
                {
                    // Removing the entry at zero keeps the table from growing with one semaphore
                    // per key ever used.
                    item = SemaphoreSlims[_key];
                    --item.RefCount;
                    if (item.RefCount == 0)
                    {
                        SemaphoreSlims.Remove(_key);
                    }
                }

                // Released outside the table lock; a waiter that already got the semaphore keeps
                // it even after removal.
                item.Value.Release();
            }
        }
    }
}
