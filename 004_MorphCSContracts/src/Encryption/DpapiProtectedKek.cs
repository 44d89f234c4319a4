using System;
using System.Security.Cryptography;
using Microsoft.AspNetCore.DataProtection;

namespace Morph.CSContracts.Encryption
{
    /// <summary>
    /// A vault master key (<see cref="KeyEncryptionKey"/>) as the MasterKey table stores it: the key bytes protected
    /// with DPAPI for the current Windows user, under an entropy of its own (itself DPAPI-protected for the machine).
    /// DPAPI exists on Windows only. Elsewhere the vault's key protection (ASP.NET Core data protection over a key
    /// folder the server names) takes its place, the two protections and the entropy kept as with DPAPI; without one
    /// protecting and unprotecting throw PlatformNotSupportedException.
    /// </summary>
    public sealed class DpapiProtectedKek
    {
        const int EntropySize = 16;
        const string Purpose = "Morph.CSContracts.Encryption.DpapiProtectedKek";

        /// <summary>
        /// The cipher key id, the row's key.
        /// </summary>
        public string CKI { get; set; }

        /// <summary>
        /// The thumbprint of the protected key, as it declares it.
        /// </summary>
        public string Thumbprint { get; set; }

        /// <summary>
        /// Base64 of the DPAPI-protected key bytes.
        /// </summary>
        public string Payload { get; set; }

        /// <summary>
        /// Base64 of the DPAPI-protected entropy the payload was protected with.
        /// </summary>
        public string EncryptedEntropy { get; set; }

        public DateTime CreatedAt { get; set; }

        public string CreatedBy { get; set; }

        public string Source { get; set; }

        /// <summary>
        /// The protection that stands for DPAPI off Windows (the vault's <see cref="CredentialVault.KeyProtection"/>).
        /// </summary>
        public IDataProtectionProvider Protection { get; set; }

        public static DpapiProtectedKek FromKey(KeyEncryptionKey kek, IDataProtectionProvider protection = null)
        {
            ArgumentNullException.ThrowIfNull(kek);
            var entropy = RandomNumberGenerator.GetBytes(EntropySize);
            byte[] payload;
            byte[] encryptedEntropy;
            if (protection != null && !OperatingSystem.IsWindows())
            {
                payload = protection.CreateProtector(Purpose, nameof(DataProtectionScope.CurrentUser), Convert.ToBase64String(entropy)).Protect(kek.ToBytes());
                encryptedEntropy = protection.CreateProtector(Purpose, nameof(DataProtectionScope.LocalMachine)).Protect(entropy);
            }
            else
            {
#pragma warning disable CA1416 // DPAPI is Windows-only; elsewhere it throws PlatformNotSupportedException
                payload = ProtectedData.Protect(kek.ToBytes(), entropy, DataProtectionScope.CurrentUser);
                encryptedEntropy = ProtectedData.Protect(entropy, null, DataProtectionScope.LocalMachine);
#pragma warning restore CA1416
            }

            return new DpapiProtectedKek
            {
                CKI = Guid.NewGuid().ToString("N"),
                Thumbprint = kek.Thumbprint,
                Payload = Convert.ToBase64String(payload),
                EncryptedEntropy = Convert.ToBase64String(encryptedEntropy),
                CreatedAt = kek.Metadata.CreatedAt,
                CreatedBy = kek.Metadata.CreatedBy,
                Source = kek.Metadata.Source,
                Protection = protection
            };
        }

        /// <summary>
        /// The key; a CryptographicException when another user (or machine) protected it.
        /// </summary>
        public KeyEncryptionKey Unprotect()
        {
            if (Protection != null && !OperatingSystem.IsWindows())
            {
                var storedEntropy = string.IsNullOrEmpty(EncryptedEntropy)
                    ? Array.Empty<byte>()
                    : Protection.CreateProtector(Purpose, nameof(DataProtectionScope.LocalMachine)).Unprotect(Convert.FromBase64String(EncryptedEntropy));
                var storedKey = Protection.CreateProtector(Purpose, nameof(DataProtectionScope.CurrentUser), Convert.ToBase64String(storedEntropy))
                    .Unprotect(Convert.FromBase64String(Payload ?? string.Empty));
                return KeyEncryptionKey.FromBytes(storedKey, new KeyEncryptionKeyMetadata { CreatedAt = CreatedAt, CreatedBy = CreatedBy, Source = Source });
            }

#pragma warning disable CA1416
            var entropy = string.IsNullOrEmpty(EncryptedEntropy)
                ? null
                : ProtectedData.Unprotect(Convert.FromBase64String(EncryptedEntropy), null, DataProtectionScope.LocalMachine);
            var keyBytes = ProtectedData.Unprotect(Convert.FromBase64String(Payload ?? string.Empty), entropy, DataProtectionScope.CurrentUser);
#pragma warning restore CA1416

            return KeyEncryptionKey.FromBytes(keyBytes, new KeyEncryptionKeyMetadata { CreatedAt = CreatedAt, CreatedBy = CreatedBy, Source = Source });
        }
    }
}
