/*
 * Encrypts and decrypts capsule bytes with AES-GCM under a per-space key. The key is fetched from
 * the key provider on every call, whether encrypting or decrypting. The typed Encrypt and Decrypt
 * add JSON serialization around EncryptBytes and DecryptBytes, and the mutable-state provider
 * calls the byte methods directly for its XML bodies. A new random nonce is drawn for each
 * encryption, so the same input never yields the same output twice.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Morph.Server.BusinessLogic.Capsules;

/// <summary>
/// Concrete <see cref="ICapsulePayloadCodec"/> that wraps the
/// JSON-serialised capsule body in AES-GCM and frames it as
/// [version(1) | nonce(12) | tag(16) | ciphertext].
/// The version byte allows future crypto upgrades without a
/// schema change.
/// </summary>
public sealed class CapsulePayloadCodec : ICapsulePayloadCodec
{
    private const byte FormatVersion = 1;
    private const int NonceSize = 12;
    private const int TagSize = 16;
    /// <summary>
    /// A null naming policy keeps property names exactly as declared; fields are not serialized.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
    {
        PropertyNamingPolicy = null,
        WriteIndented = false,
        IncludeFields = false
    };
    private readonly ICapsuleEncryptionKeyProvider _keyProvider;
    public CapsulePayloadCodec(ICapsuleEncryptionKeyProvider keyProvider)
    {
        _keyProvider = keyProvider ?? throw new ArgumentNullException(nameof(keyProvider));
    }
    public byte[] Encrypt(string spaceName, object typedCapsule, Type capsuleType)
    {
        ArgumentNullException.ThrowIfNull(typedCapsule);
        ArgumentNullException.ThrowIfNull(capsuleType);
        byte[] plaintext = JsonSerializer.SerializeToUtf8Bytes(typedCapsule, capsuleType, JsonOptions);
        return EncryptBytes(spaceName, plaintext);
    }
    /// <summary>
    /// A JSON body that deserializes to null, such as the literal null, raises
    /// InvalidOperationException instead of returning null.
    /// </summary>
    public object Decrypt(string spaceName, byte[] cipherBytes, Type capsuleType)
    {
        ArgumentNullException.ThrowIfNull(capsuleType);
        byte[] plaintext = DecryptBytes(spaceName, cipherBytes);
        return JsonSerializer.Deserialize(plaintext, capsuleType, JsonOptions)
            ?? throw new InvalidOperationException("Capsule deserialization returned null for type " + capsuleType.FullName);
    }
    /// <summary>
    /// The frame is 29 bytes plus the plaintext length, because GCM ciphertext is as long as its
    /// plaintext; for example, 100 bytes of plaintext give a 129-byte frame.
    /// </summary>
    public byte[] EncryptBytes(string spaceName, byte[] plaintext)
    {
        ArgumentNullException.ThrowIfNull(plaintext);
        byte[] key = _keyProvider.GetOrCreateKey(spaceName);
        byte[] nonce = RandomNumberGenerator.GetBytes(NonceSize);
        byte[] tag = new byte[TagSize];
        byte[] ciphertext = new byte[plaintext.Length];
        using (AesGcm aes = new AesGcm(key, TagSize))
        {
            aes.Encrypt(nonce, plaintext, ciphertext, tag);
        }
        // Layout: version at offset 0, nonce at 1–12, tag at 13–28, ciphertext from 29.
        byte[] frame = new byte[1 + NonceSize + TagSize + ciphertext.Length];
        frame[0] = FormatVersion;
        Buffer.BlockCopy(nonce, 0, frame, 1, NonceSize);
        Buffer.BlockCopy(tag, 0, frame, 1 + NonceSize, TagSize);
        Buffer.BlockCopy(ciphertext, 0, frame, 1 + NonceSize + TagSize, ciphertext.Length);
        return frame;
    }
    /// <summary>
    /// Input under 29 bytes is rejected as truncated, and a first byte other than 1 as an unknown
    /// version; exactly 29 bytes gives an empty plaintext. If the tag does not verify, because of a
    /// wrong key or changed bytes, AesGcm.Decrypt throws a CryptographicException.
    /// </summary>
    public byte[] DecryptBytes(string spaceName, byte[] cipherBytes)
    {
        ArgumentNullException.ThrowIfNull(cipherBytes);
        if (cipherBytes.Length < 1 + NonceSize + TagSize)
        {
            throw new CryptographicException("Capsule payload is truncated");
        }
        if (cipherBytes[0] != FormatVersion)
        {
            throw new CryptographicException(string.Format(CultureInfo.InvariantCulture, "Capsule payload uses unsupported format version {0}", cipherBytes[0]));
        }
        byte[] key = _keyProvider.GetOrCreateKey(spaceName);
        byte[] nonce = new byte[NonceSize];
        byte[] tag = new byte[TagSize];
        Buffer.BlockCopy(cipherBytes, 1, nonce, 0, NonceSize);
        Buffer.BlockCopy(cipherBytes, 1 + NonceSize, tag, 0, TagSize);
        int ctLen = cipherBytes.Length - 1 - NonceSize - TagSize;
        byte[] plaintext = new byte[ctLen];
        using (AesGcm aes = new AesGcm(key, TagSize))
        {
            aes.Decrypt(nonce, cipherBytes.AsSpan(1 + NonceSize + TagSize, ctLen), tag, plaintext);
        }
        return plaintext;
    }
}
