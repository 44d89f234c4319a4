using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.ServerLink;

/// <summary>
/// A value that is loaded asynchronously for a key and kept while the key stays the same: the server link
/// control keeps the session of the server it points at (the key is the server identifier, read anew on every
/// request) and asks the server again only when the link now points elsewhere or after Invalidate (connect and
/// disconnect). A load that fails or is cancelled keeps nothing, so the next request loads again.
/// </summary>
internal sealed class AsyncCached<TKey, TValue>
{
    private readonly Func<TKey> _getKey;
    private readonly Func<TKey, CancellationToken, Task<TValue>> _initializer;
    private readonly object _sync = new();

    private bool _hasValue;
    private TKey _key;
    private TValue _value;

    public AsyncCached(Func<TKey> getKey, Func<TKey, CancellationToken, Task<TValue>> initializer)
    {
        _getKey = getKey;
        _initializer = initializer;
    }

    /// <summary>The value for the current key: the kept one when it was loaded for that key, else loaded now.</summary>
    public async Task<TValue> GetValueAsync(CancellationToken token)
    {
        var key = _getKey();
        lock (_sync)
        {
            if (_hasValue && EqualityComparer<TKey>.Default.Equals(_key, key))
                return _value;
        }

        var value = await _initializer(key, token);
        lock (_sync)
        {
            _key = key;
            _value = value;
            _hasValue = true;
        }
        return value;
    }

    /// <summary>Forgets the kept value, so that the next request loads it again.</summary>
    public void Invalidate()
    {
        lock (_sync)
        {
            _hasValue = false;
            _key = default;
            _value = default;
        }
    }
}
