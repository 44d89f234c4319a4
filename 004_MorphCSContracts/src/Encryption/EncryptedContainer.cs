using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Morph.CSContracts.Encryption
{
    /// <summary>
    /// A typed, authenticated cipher text: AES-256-CBC under a crypt key, with an HMAC-SHA256 under an auth key
    /// over the type, the salt, the IV and the cipher text. The two keys are given (EncryptWithKey) or derived
    /// from a password with PBKDF2 (EncryptWithPassword). An optional RSA signature (a write key) covers the
    /// same bytes as the HMAC. Serialized as "Base64( UTF16BE ( Json(container) ) )".
    /// </summary>
    public sealed class EncryptedContainer
    {
        const int KeySize = 32;
        const int SaltSize = 16;
        const int DefaultIterations = 100_000;

        [JsonProperty("type")]
        public string TypeID { get; private set; }

        [JsonProperty("salt")]
        byte[] Salt { get; set; }

        [JsonProperty("iterations")]
        int Iterations { get; set; }

        [JsonProperty("iv")]
        byte[] IV { get; set; }

        [JsonProperty("data")]
        byte[] CipherText { get; set; }

        [JsonProperty("mac")]
        byte[] Mac { get; set; }

        [JsonProperty("signature")]
        byte[] Signature { get; set; }

        [JsonConstructor]
        EncryptedContainer() { }

        public static EncryptedContainer EncryptWithKey(string typeId, byte[] cryptKey, byte[] authKey, byte[] data)
            => Encrypt(typeId, cryptKey, authKey, data, null, 0);

        public static EncryptedContainer EncryptWithPassword(string typeId, string password, byte[] data)
        {
            var salt = RandomNumberGenerator.GetBytes(SaltSize);
            var (cryptKey, authKey) = DeriveKeys(password, salt, DefaultIterations);
            return Encrypt(typeId, cryptKey, authKey, data, salt, DefaultIterations);
        }

        public byte[] DecryptWithKey(byte[] cryptKey, byte[] authKey)
        {
            if (cryptKey == null || authKey == null)
            {
                throw new CryptographicException("No key to decrypt the container with.");
            }

            if (!CryptographicOperations.FixedTimeEquals(ComputeMac(authKey), Mac ?? Array.Empty<byte>()))
            {
                throw new CryptographicException("The container's authentication failed: wrong key or altered data.");
            }

            using var aes = Aes.Create();
            aes.Key = cryptKey;
            return aes.DecryptCbc(CipherText, IV, PaddingMode.PKCS7);
        }

        public byte[] DecryptWithPassword(string password)
        {
            if (Salt == null || Salt.Length == 0)
            {
                throw new CryptographicException("The container is not protected by a password.");
            }

            var (cryptKey, authKey) = DeriveKeys(password, Salt, Iterations);
            return DecryptWithKey(cryptKey, authKey);
        }

        /// <summary>
        /// Signs the container with the private part of a write key.
        /// </summary>
        public void Sign(WriteAccessRsaCertificate writeKey)
        {
            Signature = writeKey.SignData(SignedBytes());
        }

        /// <summary>
        /// Checks the signature with the (public part of a) write key; null when the container is not signed.
        /// </summary>
        public bool? VerifySignature(WriteAccessRsaCertificate writeKey)
        {
            if (Signature == null || Signature.Length == 0)
            {
                return null;
            }

            return writeKey.VerifyData(SignedBytes(), Signature);
        }

        public string ToBase64String()
            => Convert.ToBase64String(Encoding.BigEndianUnicode.GetBytes(JsonConvert.SerializeObject(this)));

        /// <summary>
        /// Reads a container from its serialized form; throws a FormatException (not Base64) or a
        /// CryptographicException (not a container).
        /// </summary>
        public static EncryptedContainer FromBase64String(string base64Source)
        {
            if (string.IsNullOrEmpty(base64Source))
            {
                throw new CryptographicException("No encrypted container given.");
            }

            var json = Encoding.BigEndianUnicode.GetString(Convert.FromBase64String(base64Source));
            EncryptedContainer container;
            try
            {
                container = JsonConvert.DeserializeObject<EncryptedContainer>(json);
            }
            catch (JsonException e)
            {
                throw new CryptographicException("The data is not an encrypted container.", e);
            }

            if (container == null || container.TypeID == null || container.IV == null || container.CipherText == null || container.Mac == null)
            {
                throw new CryptographicException("The data is not an encrypted container.");
            }

            return container;
        }

        static EncryptedContainer Encrypt(string typeId, byte[] cryptKey, byte[] authKey, byte[] data, byte[] salt, int iterations)
        {
            ArgumentNullException.ThrowIfNull(data);
            using var aes = Aes.Create();
            aes.Key = cryptKey;
            var iv = RandomNumberGenerator.GetBytes(16);
            var container = new EncryptedContainer
            {
                TypeID = typeId ?? string.Empty,
                Salt = salt,
                Iterations = iterations,
                IV = iv,
                CipherText = aes.EncryptCbc(data, iv, PaddingMode.PKCS7),
            };
            container.Mac = container.ComputeMac(authKey);
            return container;
        }

        static (byte[] cryptKey, byte[] authKey) DeriveKeys(string password, byte[] salt, int iterations)
        {
            var bytes = Rfc2898DeriveBytes.Pbkdf2(password ?? string.Empty, salt, iterations, HashAlgorithmName.SHA256, KeySize * 2);
            return (bytes.AsSpan(0, KeySize).ToArray(), bytes.AsSpan(KeySize, KeySize).ToArray());
        }

        byte[] ComputeMac(byte[] authKey) => HMACSHA256.HashData(authKey, SignedBytes());

        byte[] SignedBytes()
        {
            using var stream = new MemoryStream();
            using var writer = new BinaryWriter(stream);
            writer.Write(TypeID ?? string.Empty);
            writer.Write(Iterations);
            writer.Write(Salt?.Length ?? 0);
            writer.Write(Salt ?? Array.Empty<byte>());
            writer.Write(IV.Length);
            writer.Write(IV);
            writer.Write(CipherText.Length);
            writer.Write(CipherText);
            writer.Flush();
            return stream.ToArray();
        }
    }
}
