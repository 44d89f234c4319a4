namespace Morph.CSContracts.Encryption.Protectors
{
    public partial class VaultProtector
    {
        /// <summary>
        /// The KEK thumbprint of a credential stored before master keys existed: none (the 5855 migration adds the
        /// KekThumbprint column, empty for every older row).
        /// </summary>
        public const string LegacyThumbprint = null;

        /// <summary>
        /// Makes a key just imported into the vault usable in this instance: it becomes the active master key
        /// when none is active (an active key stays active).
        /// </summary>
        public void AddMasterKeyCacheEntry(KeyEncryptionKey kek)
        {
            if (kek != null && activeMasterKey == null)
            {
                activeMasterKey = kek;
            }
        }
    }
}
