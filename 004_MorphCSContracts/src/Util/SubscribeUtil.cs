/*
 * Pairs a registration action with its undo as a disposable handle, and gathers such handles in a
 * bag that disposes them together. Both dispose paths are thread-safe, and the bag disposes items
 * added after its own disposal.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Morph.CSContracts.Util
{
    public static class SubscribeUtil
    {
        public static IDisposable Subscribe(Action onAdd, Action onRemove)
        {
            try
            {
                // If onAdd throws, onRemove runs to undo any partial registration before the
                // exception is rethrown.
                onAdd();
                return new Subscription(onRemove);
            }
            catch
            {
                onRemove();
                throw;
            }
        }
    }

    public sealed class Subscription : IDisposable
    {

        private Action unsubscribe;

        public Subscription(Action unsubscribe)
        {
            this.unsubscribe = unsubscribe ?? throw new ArgumentNullException(nameof(unsubscribe));
        }

        public void Dispose()
        {
            // The atomic swap to null means only the first of repeated or concurrent Dispose calls
            // gets the callback.
            var callback = Interlocked.Exchange(ref unsubscribe, null);
            callback?.Invoke();
        }
    }

    public sealed class SubscriptionBag : IDisposable
    {
        private readonly ConcurrentBag<IDisposable> bag =
            new ConcurrentBag<IDisposable>();
        private int disposed;

        public void Add(IDisposable d)
        {
            if (d == null)
            {
                return;
            }

            if (Volatile.Read(ref disposed) != 0)
            {
                d.Dispose();
                return;
            }

            bag.Add(d);

            // A Dispose that ran during the Add may have drained the bag already.
            if (Interlocked.CompareExchange(ref disposed, 1, 1) != 0)
            {
                // Reached when disposal has begun, so the item just added is drained and disposed
                // here.
                while (bag.TryTake(out var item))
                {
                    item.Dispose();
                }
            }
        }

        public void Dispose()
        {
            // Setting the flag before draining makes later Add calls dispose their own items.
            if (Interlocked.Exchange(ref disposed, 1) != 0)
            {
                return;
            }

            while (bag.TryTake(out var d))
            {
                d.Dispose();
            }
        }
    }
}
