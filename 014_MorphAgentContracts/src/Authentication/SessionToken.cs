/*
 * Holds a 32-byte session token as four 64-bit fields, built from raw bytes, hex text or
 * cryptographic random bytes. The hex, array and memory outputs and fixed-time comparison all go
 * through WriteBytes, whose cast mirrors the constructor's, so bytes round-trip unchanged. Equals
 * compares fields directly, while FixedTimeEquals compares bytes in time that does not depend on
 * where they differ.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Morph.AgentContracts.FastLine.Protocol;
using ProtoBuf;

namespace Morph.AgentContracts.Authentication;

/// <summary>
/// Represents a 256-bit session token for agent authentication.
/// </summary>
public readonly struct SessionToken : IEquatable<SessionToken>
{
    public const int Size = 32;
    /// <summary>
    /// Raw token bytes in host byte order; never used as numbers, only copied, compared and hashed.
    /// </summary>
    private readonly long _a, _b, _c, _d;

    public SessionToken(ReadOnlySpan<byte> bytes)
    {
        // Exactly 32 bytes are required; a 31- or 33-byte span throws.
        if (bytes.Length != Size)
            throw new ArgumentException($"Token must be {Size} bytes, got {bytes.Length}", nameof(bytes));

        // Reinterprets the span in place as four longs, in host byte order.
        var longSpan = MemoryMarshal.Cast<byte, long>(bytes);
        _a = longSpan[0];
        _b = longSpan[1];
        _c = longSpan[2];
        _d = longSpan[3];
    }
    
    public static SessionToken FromHexString(string hex)
    {
        // Null, empty or any length other than 64 throws here; a 64-character string with non-hex
        // characters throws FormatException from Convert.FromHexString instead.
        if (string.IsNullOrEmpty(hex) || hex.Length != Size * 2)
            throw new ArgumentException($"Hex string must be {Size * 2} characters", nameof(hex));

        return new SessionToken(Convert.FromHexString(hex));
    }

    /// <summary>
    /// Tries to parse a session token from a hexadecimal string.
    /// </summary>
    /// <param name="hex">64-character hex string</param>
    /// <param name="token">Parsed token (only valid if method returns true)</param>
    /// <returns>True if parsing succeeded, false otherwise</returns>
    public static bool TryFromHexString(string hex, out SessionToken token)
    {
        token = default;

        // Unlike FromHexString, this also rejects whitespace-only input and lets no exception
        // escape; token stays default on every false return.
        if (string.IsNullOrWhiteSpace(hex) || hex.Length != Size * 2)
            return false;

        try
        {
            token = new SessionToken(Convert.FromHexString(hex));
            return true;
        }
        catch (FormatException)
        {
            return false;
        }
    }

    public static SessionToken CreateRandom()
    {
        Span<byte> bytes = stackalloc byte[Size];
        RandomNumberGenerator.Fill(bytes);
        return new SessionToken(bytes);
    }

    public string ToHexString()
    {
        Span<byte> bytes = stackalloc byte[Size];
        WriteBytes(bytes);
        return Convert.ToHexString(bytes);
    }
    
    public void WriteBytes(Span<byte> destination)
    {
        // For a 40-byte destination the cast yields five longs; only the first four are written
        // and bytes 32 to 39 are left untouched.
        if (destination.Length < Size)
            throw new ArgumentException($"Destination must be at least {Size} bytes", nameof(destination));

        var longSpan = MemoryMarshal.Cast<byte, long>(destination);
        longSpan[0] = _a;
        longSpan[1] = _b;
        longSpan[2] = _c;
        longSpan[3] = _d;
    }

    public byte[] ToByteArray()
    {
        var bytes = new byte[Size];
        WriteBytes(bytes);
        return bytes;
    }

    public bool IsEmpty => _a == 0 && _b == 0 && _c == 0 && _d == 0;

    public bool FixedTimeEquals(SessionToken other)
    {
        Span<byte> thisBytes = stackalloc byte[Size];
        Span<byte> otherBytes = stackalloc byte[Size];

        WriteBytes(thisBytes);
        other.WriteBytes(otherBytes);

        return CryptographicOperations.FixedTimeEquals(thisBytes, otherBytes);
    }

    /// <summary>
    /// Short-circuits on the first differing field, consistent with GetHashCode and the operators.
    /// </summary>
    public bool Equals(SessionToken other) => _a == other._a && _b == other._b && _c == other._c && _d == other._d;

    public override bool Equals(object? obj) => obj is SessionToken token && Equals(token);
    public override int GetHashCode() => HashCode.Combine(_a, _b, _c, _d);

    public static bool operator ==(SessionToken left, SessionToken right) => left.Equals(right);
    public static bool operator !=(SessionToken left, SessionToken right) => !left.Equals(right);
    public System.ReadOnlyMemory<byte> ToReadOnlyMemory() => ToByteArray();
    public override string ToString() => ToHexString();
}
