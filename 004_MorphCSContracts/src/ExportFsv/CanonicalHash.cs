/*
 * Wraps a uint hash as a struct that is compared by value and implements IEquatable, so the hash
 * can key collections without boxing.
 */
using System.Runtime.CompilerServices;

namespace Morph.CSContracts.ExportFsv;

internal struct CanonicalHash : IEquatable<CanonicalHash>
{
    public uint value;

    /// <summary>
    /// In the default unchecked context a negative int is kept bit for bit. For example, -1 becomes
    /// uint.MaxValue, and GetHashCode casts it back to -1.
    /// </summary>
    internal CanonicalHash(int value) => this.value = (uint) value;

    internal CanonicalHash(uint value) => this.value = value;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Equals(CanonicalHash other) => value == other.value;

    public override bool Equals(object obj) => obj is CanonicalHash other && Equals(other);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override int GetHashCode() => (int) value;
}
