#nullable enable
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services.Boards;

/// <summary>
/// A per-key debouncer: the values given within one window are reduced to the last one of each
/// key, and the window's values are handed to the flush as one block when it ends. The first value
/// after a flush opens the next window.
/// </summary>
internal sealed class DebounceReducer<TKey, TValue> : IDisposable where TKey : notnull
{
    private readonly Func<IDictionary<TKey, TValue>, CancellationToken, Task> _flush;
    private readonly int _windowMilliseconds;
    private readonly CancellationTokenSource _cts = new();
    private readonly object _lock = new();
    private Dictionary<TKey, TValue> _pending = new();
    private bool _windowOpen;

    public DebounceReducer(Func<IDictionary<TKey, TValue>, CancellationToken, Task> flush, int windowMilliseconds)
    {
        _flush = flush;
        _windowMilliseconds = windowMilliseconds;
    }

    public void DebounceReduce(TKey key, TValue value)
    {
        lock (_lock)
        {
            if (_cts.IsCancellationRequested) return;
            _pending[key] = value;
            if (_windowOpen) return;
            _windowOpen = true;
        }
        _ = FlushAfterWindowAsync();
    }

    private async Task FlushAfterWindowAsync()
    {
        try
        {
            await Task.Delay(_windowMilliseconds, _cts.Token);
        }
        catch (OperationCanceledException)
        {
            return;
        }
        Dictionary<TKey, TValue> block;
        lock (_lock)
        {
            block = _pending;
            _pending = new Dictionary<TKey, TValue>();
            _windowOpen = false;
        }
        await _flush(block, _cts.Token);
    }

    public void Dispose()
    {
        lock (_lock)
        {
            if (_cts.IsCancellationRequested) return;
            _cts.Cancel();
        }
    }
}
