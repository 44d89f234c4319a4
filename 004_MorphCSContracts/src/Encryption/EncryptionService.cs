using System;
using System.Security.Cryptography;
using System.Text;

namespace Morph.CSContracts.Encryption
{
    /// <summary>
    /// Encrypts what a repository stores: with the read key (a ReadAccessMasterKey) for reading, and signed with
    /// the write key (WriteAccessRsaCertificate) where a writer's signature is kept. A subclass reads and stores
    /// the keys in its kind of container (TContainer) and sets the key providers.
    /// </summary>
    public abstract class EncryptionService<TContainer>
    {
        /// <summary>
        /// Type of the container a data connector is stored in.
        /// </summary>
        public const string ConnectorTypeId = "REPOSITORY_XDC";

        /// <summary>
        /// Type of the container a mutable state is stored in.
        /// </summary>
        public const string MutableStateTypeId = "REPOSITORY_MUTABLE_STATE";

        /// <summary>
        /// The read key of the repository now open, or null while none is unlocked.
        /// </summary>
        protected Func<ReadAccessMasterKey> ReadKeyProvider { get; set; }

        protected Func<WriteAccessRsaCertificate> PublicWriteKeyProvider { get; set; }

        protected Func<WriteAccessRsaCertificate> PrivateWriteKeyProvider { get; set; }

        protected abstract bool HasReadKey(TContainer container);

        protected abstract ReadAccessMasterKey GetReadKey(TContainer container, string readPassword);

        protected abstract WriteAccessRsaCertificate GetPublicWriteKey(TContainer container);

        protected abstract WriteAccessRsaCertificate GetPrivateWriteKey(TContainer container, string writePasswordHash);

        protected abstract void SetWriteKeys(TContainer container, WriteAccessRsaCertificate writeKey, string writePasswordHash);

        protected abstract void SetReadKey(TContainer container, ReadAccessMasterKey readKey, string readPassword);

        /// <summary>
        /// Throws when the container's stored key is not the one this service unlocked.
        /// </summary>
        protected abstract void EnsureReadKeyValid(TContainer container);

        /// <summary>
        /// A repository without a read password of its own uses the empty one.
        /// </summary>
        protected static string CoalesceReadPassword(string readPassword) => readPassword ?? string.Empty;

        /// <summary>
        /// A repository without a write password of its own uses the empty one.
        /// </summary>
        protected static string CoalesceWritePasswordHash(string writePasswordHash) => writePasswordHash ?? string.Empty;

        /// <summary>
        /// Encrypts a serialized mutable state with the read key now open; null and empty stay as they are.
        /// </summary>
        public string EncryptMutableState(string serializedState)
        {
            if (string.IsNullOrEmpty(serializedState))
            {
                return serializedState;
            }

            return EncryptMutableStateWithCustomKey(serializedState, RequireReadKey());
        }

        /// <summary>
        /// Decrypts what EncryptMutableState returned; null and empty stay as they are.
        /// </summary>
        public string DecryptMutableState(string encryptedState)
        {
            if (string.IsNullOrEmpty(encryptedState))
            {
                return encryptedState;
            }

            var container = EncryptedContainer.FromBase64String(encryptedState);
            if (!string.Equals(container.TypeID, MutableStateTypeId, StringComparison.InvariantCulture))
            {
                throw new CryptographicException($"The stored mutable state has type '{container.TypeID}', which is not expected.");
            }

            return Encoding.UTF8.GetString(RequireReadKey().DecryptData(container));
        }

        public static string EncryptMutableStateWithCustomKey(string serializedState, ReadAccessMasterKey readKey)
        {
            ArgumentNullException.ThrowIfNull(readKey);
            return readKey.EncryptData(Encoding.UTF8.GetBytes(serializedState ?? string.Empty), MutableStateTypeId).ToBase64String();
        }

        /// <summary>
        /// Encrypts a serialized data connector with the read key and signs it with the private write key.
        /// </summary>
        public static string EncryptConnectorWithCustomKeys(string serializedConnector, ReadAccessMasterKey readKey, WriteAccessRsaCertificate privateWriteKey)
        {
            ArgumentNullException.ThrowIfNull(readKey);
            ArgumentNullException.ThrowIfNull(privateWriteKey);
            var container = readKey.EncryptData(Encoding.UTF8.GetBytes(serializedConnector ?? string.Empty), ConnectorTypeId);
            container.Sign(privateWriteKey);
            return container.ToBase64String();
        }

        ReadAccessMasterKey RequireReadKey()
            => ReadKeyProvider?.Invoke() ?? throw new CryptographicException("The repository's read key is not unlocked.");
    }
}
