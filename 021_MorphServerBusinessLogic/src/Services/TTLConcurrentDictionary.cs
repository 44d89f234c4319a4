/*
 * Holds key/value pairs that each carry an absolute UTC expiry time, and hides an entry from reads
 * once that time has passed. A timer sweeps out expired entries every cleanup interval, five
 * minutes by default. Each entry it removes, and each entry CleanupAll removes, is passed with its
 * key to an optional removal action. Reads compare expiry with the current UTC time, so an expired
 * entry is invisible even before a sweep removes it. All entries live in one ConcurrentDictionary,
 * and writes store a new immutable wrapper rather than changing the existing one.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Logging;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services;

public class TTLConcurrentDictionary<TKey, TValue> : ITTLConcurrentDictionary<TKey, TValue>, IDisposable
{
    private readonly ConcurrentDictionary<TKey,TTLItem<TValue>> _items = new();
    private Timer _timer;

    private Action<TKey, TValue> _ttlRemovalCleanupAction;
    private TimeSpan _cleanupInterval = TimeSpan.FromMinutes(5);
    
    /// <summary>
    /// An item is valid only strictly before RemoveAfterUtc: with RemoveAfterUtc at 12:00:00, a
    /// check at exactly 12:00:00 gives IsValid false, so the item counts as expired.
    /// </summary>
    private sealed class TTLItem<T>
    {
        public TTLItem(T elem, DateTime removeAfterUtc)
        {
            Elem = elem;
            RemoveAfterUtc = removeAfterUtc;
        }

        public bool IsValid(DateTime dateTimeUtc)
        {
            return this.RemoveAfterUtc > dateTimeUtc;
        }

        public bool IsAbleToCleanup(DateTime dateTimeUtc)
        {
            return !this.IsValid(dateTimeUtc);
        }

        public T Elem { get; }

        public DateTime RemoveAfterUtc { get; }
    }

    public TTLConcurrentDictionary()
    {
        // The first sweep runs one interval after construction, then it repeats at that interval.
        _timer = new Timer(TimerEventCallback, null, _cleanupInterval, _cleanupInterval);
    }

    private void TimerEventCallback(object state)
    {
        try
        {
            // Stops further ticks while the sweep runs; the finally block restarts the timer with
            // the current interval, picking up any value set by ChangeCleanupInterval meanwhile.
            _timer?.Change(Timeout.Infinite, Timeout.Infinite);
            try
            {
                this.Cleanup(DateTime.UtcNow);
            }
            finally
            {
                _timer?.Change(_cleanupInterval, _cleanupInterval);
            }
        }
        catch (Exception e)
        {
            // Logged rather than rethrown, because an exception escaping a thread-pool timer
            // callback would end the process.
            Loggers.WebConsole.Warning(e, "Unhandled error in TTLConcurrentDictionary timer callback");
        }
    }

    public void CleanupAll()
    {
        // Removes every entry, expired or not, running the removal action only for entries this
        // call actually removed.
        foreach (var tdPair in _items)
        {
            this.CleanItem(tdPair.Key);
        }
    }

    public void Cleanup(DateTime dateTimeUtc)
    {
        // The expired entries are copied into an array before removal so that the sweep works on a
        // fixed list rather than removing while enumerating the live dictionary.
        var toCleanup = _items.Where(x => x.Value.IsAbleToCleanup(dateTimeUtc)).ToArray();
        for(var i=0; i<toCleanup.Length; ++i)
        {
            this.CleanExpiredItem(toCleanup[i]);
        }
    }

    private void CleanExpiredItem(System.Collections.Generic.KeyValuePair<TKey, TTLItem<TValue>> pair)
    {
        // The entry is removed only if it is still the one seen as expired, so a concurrent
        // refresh of the key keeps its new value.
        if (_items.TryRemove(pair))
        {
            RunCleanupAction(pair.Key, pair.Value.Elem);
        }
    }

    private void CleanItem(TKey key)
    {
        // Removes by key alone, so whatever value is current at that moment is taken.
        if (_items.TryRemove(key, out var item))
        {
            RunCleanupAction(key, item.Elem);
        }
    }

    private void RunCleanupAction(TKey key, TValue value)
    {
        if (_ttlRemovalCleanupAction != null)
        {
            try
            {
                // Errors are logged so one failing action does not stop the rest of a sweep.
                _ttlRemovalCleanupAction?.Invoke(key, value);
            }
            catch (Exception e)
            {
                Loggers.WebConsole.Warning(e, "Unhandled error in TTLConcurrentDictionary cleanup action");
            }
        }
    }

    public void SetTtlRemovalCleanupAction(Action<TKey,TValue> action)
    {
        _ttlRemovalCleanupAction = action;
    }

    public bool TryRemoveItem(TKey key, out TValue value)
    {
        // Returns the removed value without checking expiry and without running the removal
        // action.
        if (_items.TryRemove(key, out var item))
        {
            value = item.Elem;
            return true;
        }
        value = default;
        return false;
    }

    public FSharpOption<TValue> TryGetValueOption(TKey key)
    {
        return this.TryGetValue(key, out var elem) ? FSharpOption<TValue>.Some(elem) : FSharpOption<TValue>.None;
    }


    public FSharpOption<TValue> TryRemoveItemOption(TKey key)
    {
        // The entry is removed even when expired, but None is returned in that case.
        return _items.TryRemove(key, out var item) && item.IsValid(DateTime.UtcNow) ? FSharpOption<TValue>.Some(item.Elem) : FSharpOption<TValue>.None;
    }

    public void Clear()
    {
        // Entries are dropped without invoking the removal action.
        _items.Clear();
    }

    public void ChangeCleanupInterval(TimeSpan newInterval)
    {
        // Zero or negative intervals are ignored.
        if (newInterval > TimeSpan.Zero)
        {
            this._cleanupInterval = newInterval;
            _timer?.Change(_cleanupInterval, _cleanupInterval);
        }
    }

    /// <summary>
    /// Includes expired entries that no sweep has removed yet.
    /// </summary>
    public int Count => _items.Count;

    public void Dispose()
    {
        _timer?.Dispose();
        // Setting null turns the ?. timer calls in the callback and in ChangeCleanupInterval into
        // no-ops after disposal.
        _timer = null;
    }

    public bool TryGetValue(TKey key, out TValue value)
    {
        if (_items.TryGetValue(key, out var item))
        {
            if (item.IsValid(DateTime.UtcNow))
            {
                value = item.Elem;
                return true;
            }
            value = default;
            return false;
        }
        value = default;
        return false;
    }

    public TValue AddOrUpdate(TKey key, TValue value, DateTime removeAfterUtc)
    {
        var item = new TTLItem<TValue>(value, removeAfterUtc);
        // The update lambda ignores the old item, so an existing key gets both the new value and
        // the new expiry.
        return _items.AddOrUpdate(key, item,(TKey key1, TTLItem<TValue> ttlItem) => item).Elem;
    }

    public TValue AddOrUpdateWithFactory(TKey key, Func<TKey, TValue> addValueFactory, Func<TKey, TValue, TValue> updateValueFactory, DateTime removeAfterUtc)
    {
        // Under contention ConcurrentDictionary may call either factory more than once; an update
        // also resets the expiry.
        return _items.AddOrUpdate(key, key1 => new TTLItem<TValue>(addValueFactory(key1), removeAfterUtc), (key1, ttlItem) => new TTLItem<TValue>(updateValueFactory(key1, ttlItem.Elem), removeAfterUtc)).Elem;
    }

    public TValue GetOrAdd(TKey key, TValue value, DateTime removeAfterUtc)
    {
        var item = new TTLItem<TValue>(value, removeAfterUtc);
        // For an existing key the stored value is returned with its old expiry, even if that
        // expiry has passed.
        return _items.GetOrAdd(key, item).Elem;
    }

    public bool TryUpdate(TKey key, TValue newValue, DateTime removeAfterUtc)
    {
        if (_items.TryGetValue(key, out var item))
        {
            var updatingItem = new TTLItem<TValue>(newValue, removeAfterUtc);
            // A compare-and-swap against the item just read, so it returns false if another thread
            // replaced the entry in between.
            return _items.TryUpdate(key, updatingItem, item);
        }
        return false;
    }

    public TValue[] GetValuesWhere(Func<TValue, bool> predicate)
    {
        // UtcNow is read once per item, not once per call.
        return _items.Values.Where(x => x.IsValid(DateTime.UtcNow)).Select(x => x.Elem).Where(predicate).ToArray();
    }
}
