using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using Morph.CSContracts.Encryption;

namespace Morph.Server.BusinessLogic.Capsules;

/// <summary>
/// Concrete <see cref="ICapsuleEncryptionKeyProvider"/> backed by
/// the cluster's existing
/// <see cref="Morph.CSContracts.Encryption.IDbSignaturesVault"/>.
/// Each per-space AES key is stored as a
/// <see cref="Morph.CSContracts.Encryption.DbSignatureCredentialContainer"/>
/// keyed by <c>"capsuleKey:{spaceName}"</c>.
/// The container's XDocument carries the raw AES bytes Base64-encoded
/// in a single <c>Key</c> element.
/// We keep an in-memory cache so that we don't have to query the
/// vault on every encrypt / decrypt call.
/// </summary>
public sealed class CapsuleEncryptionKeyProvider : ICapsuleEncryptionKeyProvider
{
    /// <summary>
    /// 256 bits gives a 32-byte key, so AES-256 is used.
    /// </summary>
    private const int AesKeyBits = 256;
    private const string KeyIdPrefix = "capsuleKey:";
    private readonly IDbSignaturesVault _vault;
    private readonly ConcurrentDictionary<string, byte[]> _cache;
    private readonly object _writeLock;
    public CapsuleEncryptionKeyProvider(IDbSignaturesVault vault)
    {
        _vault = vault ?? throw new ArgumentNullException(nameof(vault));
        // Case-insensitive keys, so space names differing only in case share one cached key,
        // matching the case-insensitive vault id lookup.
        _cache = new ConcurrentDictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        _writeLock = new object();
    }
    public byte[] GetOrCreateKey(string spaceName)
    {
        if (string.IsNullOrWhiteSpace(spaceName))
        {
            throw new ArgumentException("spaceName required", nameof(spaceName));
        }
        // Lock-free fast path; after the first call for a space, the vault is not read again.
        if (_cache.TryGetValue(spaceName, out byte[]? cached))
        {
            return cached;
        }
        // Double-checked under the lock so two concurrent first calls cannot each create and save
        // a different key for the same space.
        lock (_writeLock)
        {
            if (_cache.TryGetValue(spaceName, out cached))
            {
                return cached;
            }
            string id = KeyIdPrefix + spaceName;
            DbSignatureCredentialContainer? existing = _vault.ReadAllDbSignatureCredentials()
                .FirstOrDefault(x => string.Equals(x.Id, id, StringComparison.OrdinalIgnoreCase));
            string? existingB64 = existing?.XDocument.Root?.Element("Key")?.Value;
            // A key is generated only when no vault entry exists or its Key element is empty.
            // Otherwise data encrypted under the stored key would become unreadable.
            if (existingB64 is not null && existingB64.Length > 0)
            {
                byte[] existingKey = Convert.FromBase64String(existingB64);
                _cache[spaceName] = existingKey;
                return existingKey;
            }
            byte[] freshKey = RandomNumberGenerator.GetBytes(AesKeyBits / 8);
            XDocument xDoc = new XDocument(new XElement("Credentials",
                new XElement("Key", Convert.ToBase64String(freshKey))));
            // The key is saved to the vault before it is cached, so no key is handed out unless
            // its save returned.
            _vault.SaveDbSignatureCredential(id, new DbSignatureCredentialContainer(id, xDoc));
            _cache[spaceName] = freshKey;
            return freshKey;
        }
    }
}
