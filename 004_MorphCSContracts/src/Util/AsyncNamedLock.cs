/*
 * Gives each key its own one-at-a-time lock, created on demand and dropped once no caller holds or
 * waits on it. Lock and LockAsync first call Add, which counts the caller under the dictionary
 * lock, then wait on that key's semaphore. The returned UnLocker releases the semaphore and
 * decrements the count through TryRemove, and a failed or cancelled wait decrements without
 * releasing.
 */
namespace Morph.CSContracts.Util;


public sealed class AsyncNamedLock<TObject> : IAsyncNamedLock<TObject>
{
    private readonly Dictionary<TObject, NameCount<SemaphoreSlim>> _dictionary =
        new Dictionary<TObject, NameCount<SemaphoreSlim>>();

    private SemaphoreSlim Add(TObject item)
    {
        NameCount<SemaphoreSlim> nameCount;

        lock (_dictionary)
        {
            if (_dictionary.TryGetValue(item, out nameCount))
            {
                // The count covers waiters as well as the holder, so the entry stays while anyone
                // still needs it.
                ++nameCount.Count;
            }
            else
            {
                nameCount = new NameCount<SemaphoreSlim>(new SemaphoreSlim(1, 1));
                _dictionary[item] = nameCount;
            }
        }

        return nameCount.Name;
    }

    private bool TryRemove(
        TObject item,
        bool release,
        out SemaphoreSlim semaphoreSlim
    )
    {
        semaphoreSlim = null;

        NameCount<SemaphoreSlim> nameCount;

        lock (_dictionary)
        {
            if (!_dictionary.TryGetValue(item, out nameCount))
            {
                return false;
            }

            --nameCount.Count;
            if (release)
            {
                nameCount.Name.Release();
            }

            // With a holder and one waiter the count is 2; the holder's dispose drops it to 1 and
            // keeps the entry, and the waiter's later dispose drops it to 0, removing the entry
            // and handing the semaphore out for disposal.
            if (nameCount.Count == 0)
            {
                _dictionary.Remove(item);
                semaphoreSlim = nameCount.Name;
            }

            return true;
        }
    }
    
    public IDisposable Lock(TObject key)
    {
        var semaphoreSlim = Add(key);

        try
        {
            semaphoreSlim.Wait();
        }
        catch
        {
            // The wait never acquired the semaphore, so release is false to avoid freeing a slot
            // another caller holds.
            TryRemove(key, false, out var semaphoreSlimToDispose);

            semaphoreSlimToDispose?.Dispose();
            throw;
        }

        return new UnLocker(this, key);
    }
    
    public Task<IDisposable> LockAsync(TObject key, CancellationToken cancellationToken=default)
    {
        async Task<IDisposable> WaitAsync()
        {
            var semaphoreSlim = Add(key);

            try
            {
                await semaphoreSlim.WaitAsync(cancellationToken).ConfigureAwait(false);
            }
            catch
            {
                TryRemove(key, false, out var semaphoreSlimToDispose);

                semaphoreSlimToDispose?.Dispose();
                throw;
            }

            return new UnLocker(this, key);
        }

        return WaitAsync();
    }

    private class UnLocker : IDisposable
    {
        private readonly AsyncNamedLock<TObject> _owner;
        private readonly TObject _key;

        private int _disposed;

        public UnLocker(
            AsyncNamedLock<TObject> owner,
            TObject key
        )
        {
            _owner = owner;
            _key = key;
        }

        public void Dispose()
        {
            // A second Dispose returns here, so the count is not decremented twice.
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
            {
                return;
            }

            _owner.TryRemove(_key, true, out var semaphoreSlim);
            semaphoreSlim?.Dispose();
        }
    }

    /// <summary>
    /// Count is only changed while _dictionary is locked.
    /// </summary>
    private class NameCount<T>
    {
        public NameCount(T name)
        {
            Count = 1;
            Name  = name;
        }

        public int Count { get; set; }
        public T Name    { get;}
    }
}
