using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Morph.CSContracts.Encryption
{
    /// <summary>
    /// Represents a master key, consisting of two AES-256 symmetric keys of 32 bytes each, CryptKey and AuthKey, which function as a pair.
    /// Consequently, the serialized ReadAccessMasterKey is 64 bytes in size. It is persisted only in password-protected form
    /// (see <see cref="ToBase64EncryptedContainer"/>).
    /// </summary>
    public class ReadAccessMasterKey
    {
        /// <summary>
        /// The 32-byte authentication key.
        /// </summary>
        public byte[] AuthKey { get; private set; }


        void SetAuthKey(byte[] authKey)
        {
            AuthKey = authKey;
        }

        /// <summary>
        /// The 32-byte encryption key.
        /// </summary>
        public byte[] CryptKey { get; private set; }


        void SetCryptKey(byte[] cryptKey)
        {
            CryptKey = cryptKey;
        }


        /// <summary>
        /// Returns an all new ReadAccessMasterKey where the Auth and Crypt keys are from the RNG.
        /// </summary>
        /// <returns></returns>
        public static ReadAccessMasterKey Generate()
        {
            var pkcRsa = new ReadAccessMasterKey();

            // 256 / 8 = 32 bytes per key, 64 bytes in total. Every length check in this class
            // relies on this.
            pkcRsa.SetAuthKey(new byte[256 / 8]);
            pkcRsa.SetCryptKey(new byte[256 / 8]);
            var rnb = RandomNumberGenerator.Create();
            rnb.GetBytes(pkcRsa.AuthKey);
            rnb.GetBytes(pkcRsa.CryptKey);

            return pkcRsa;
        }


        public EncryptedContainer EncryptData(byte[] data, string resultingTypeId)
        {
            return EncryptedContainer.EncryptWithKey(resultingTypeId, CryptKey, AuthKey, data);
        }


        public byte[] DecryptData(EncryptedContainer container)
        {
            return container.DecryptWithKey(CryptKey, AuthKey);
        }


        public string ToBase64EncryptedContainer(string password)
        {
            // The payload is CryptKey then AuthKey (64 bytes). It is tagged with
            // MasterKeyIdentifier so FromBase64EncryptedContainer can reject other container
            // types.
            return EncryptedContainer.EncryptWithPassword(ApplicationConstants.MasterKeyIdentifier, password, ToRawDataContainer()).ToBase64String();
        }


        public static ReadAccessMasterKey FromBase64EncryptedContainer(string base64Source, string password)
        {
            var container = EncryptedContainer.FromBase64String(base64Source);


            var expectedLengthBytes = 32; // aka 256 bits, symmetric keys (each of the two MasterKey keys consist of 256 bits, and the entire MasterKey container is comprised of two keys)

            // The type is checked before DecryptWithPassword, so a container of another type fails
            // without doing the password-based decryption.
            if (!string.Equals(container.TypeID, ApplicationConstants.MasterKeyIdentifier, StringComparison.InvariantCulture))
            {
                throw new CryptographicException($"The loaded data source's Master Key is defined as having type '{container.TypeID}', which is not expected.");
            }
            

            var decryptedContainer = container.DecryptWithPassword(password);


            // FromSerializedPayload repeats this length check but throws a plain Exception. This
            // check keeps the failure a CryptographicException for callers.
            if (decryptedContainer.Length != (expectedLengthBytes * 2))
            {
                throw new CryptographicException($"Unlocked master key container was of size {decryptedContainer.Length}, but should be of size {expectedLengthBytes*2}.");
            }

            return FromSerializedPayload(decryptedContainer);
        }


        byte[] ToRawDataContainer()
        {
            using var stream = new MemoryStream();
            using var binaryWriter = new BinaryWriter(stream);

            // BinaryWriter.Write(byte[]) writes raw bytes without a length prefix, so the output
            // is exactly 32 + 32 = 64 bytes. The order must match the reads in
            // FromSerializedPayload.
            binaryWriter.Write(CryptKey);
            binaryWriter.Write(AuthKey);

            return stream.ToArray();
        }


        internal static ReadAccessMasterKey FromSerializedPayload(byte[] rawContainer)
        {
            if (rawContainer == null)
            {
                throw new System.ArgumentNullException("Null container.");
            }

            if (rawContainer.Length != (32 * 2))
            {
                throw new System.Exception($"Container of size {rawContainer.Length} provided, but  {32*2} expected (32-byte crypt, 32-byte auth).");
            }

            using var stream = new MemoryStream(rawContainer);
            using var binaryReader = new BinaryReader(stream);

            var result = new ReadAccessMasterKey();
            // Reads back in write order: the first 32 bytes are CryptKey, the next 32 are AuthKey.
            result.SetCryptKey(binaryReader.ReadBytes(32));
            result.SetAuthKey(binaryReader.ReadBytes(32));

            return result;
        }

        public static ReadAccessMasterKey FromBase64Plaintext(string plainText)
        {
            // Convert.FromBase64String throws FormatException on invalid input before any length
            // check.
            var rawData = Convert.FromBase64String(plainText);
            return FromSerializedPayload(rawData);
        }

        public string ToBase64Plaintext()
        {
            // Unprotected raw keys: 64 bytes encode to 88 Base64 characters.
            return Convert.ToBase64String(ToRawDataContainer());
        }
    }
}
