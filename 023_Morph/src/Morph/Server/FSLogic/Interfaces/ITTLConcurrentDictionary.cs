/*
 * Declares a disposable concurrent dictionary whose entries carry an absolute UTC removal time. It
 * offers try-style and option-style reads and removals, adds and updates with values or factories,
 * a cleanup interval that can be changed, and a callback for entries removed by TTL.
 */
using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Interfaces;

public interface ITTLConcurrentDictionary<TKey, TValue> : IDisposable
{
    bool TryRemoveItem(TKey key, out TValue value);

    bool TryGetValue(TKey key, out TValue value);

    TValue AddOrUpdate(TKey key, TValue value, DateTime removeAfterUtc);

    TValue AddOrUpdateWithFactory(TKey key, Func<TKey, TValue> addValueFactory,
        Func<TKey, TValue, TValue> updateValueFactory, DateTime removeAfterUtc);

    bool TryUpdate(TKey key, TValue newValue, DateTime removeAfterUtc);

    FSharpOption<TValue> TryGetValueOption(TKey key);

    FSharpOption<TValue> TryRemoveItemOption(TKey key);

    void Clear();

    void ChangeCleanupInterval(TimeSpan newInterval);

    int Count { get; }

    void SetTtlRemovalCleanupAction(Action<TKey, TValue> action);
}
