/*
 * Wraps a byte array rented from the shared ArrayPool under a fixed logical length, with read-only
 * views public and writable views internal. Copies of the struct share one Lifetime object, so
 * disposing any copy returns the array once and makes the views of every copy throw
 * ObjectDisposedException. A zero length rents nothing, and its views stay empty.
 */
using System.Buffers;
using System.Threading;

namespace Morph.AgentContracts.FastLine.Protocol;

public readonly struct PooledBuffer : IDisposable
{
    private readonly Lifetime? _lifetime;
    private readonly int _length;

    public PooledBuffer(int length)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(length);
        _length = length;
        // Rent may hand back a longer array, so every view is sliced to _length.
        _lifetime = length == 0 ? null : new Lifetime { Array = ArrayPool<byte>.Shared.Rent(length) };
    }

    public int Length => _length;

    public bool IsEmpty
        => _length == 0;

    public ReadOnlyMemory<byte> Memory
        => _length == 0 ? ReadOnlyMemory<byte>.Empty : GetArrayOrThrow().AsMemory(0, _length);

    public ReadOnlySpan<byte> Span
        => _length == 0 ? ReadOnlySpan<byte>.Empty : GetArrayOrThrow().AsSpan(0, _length);

    internal Memory<byte> WritableMemory
        => _length == 0 ? Memory<byte>.Empty : GetArrayOrThrow().AsMemory(0, _length);

    internal Span<byte> WritableSpan
        => _length == 0 ? Span<byte>.Empty : GetArrayOrThrow().AsSpan(0, _length);

    internal ArraySegment<byte> GetArraySegmentForWriting()
        => _length == 0 ? default : new ArraySegment<byte>(GetArrayOrThrow(), 0, _length);

    private byte[] GetArrayOrThrow()
    {
        var lifetime = _lifetime;
        if (lifetime is null)
            throw new ObjectDisposedException(nameof(PooledBuffer));

        // A null slot means some copy has already disposed the buffer.
        return Volatile.Read(in lifetime.Array) ?? throw new ObjectDisposedException(nameof(PooledBuffer));
    }

    public void Dispose()
    {
        var lifetime = _lifetime;
        if (lifetime is null)
            return;

        // The exchange lets only the first Dispose call take the array, so repeated calls never
        // return it to the pool twice.
        var array = Interlocked.Exchange(ref lifetime.Array, null);
        if (array is null)
            return;

        ArrayPool<byte>.Shared.Return(array);
    }

    /// <summary>
    /// A class, so that struct copies share one slot.
    /// </summary>
    private sealed class Lifetime
    {
        public byte[]? Array;
    }
}
