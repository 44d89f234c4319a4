namespace Morph.CSContracts.Encryption
{
    /// <summary>
    /// Encryption scheme settings.
    /// </summary>
    public static class EncryptionScheme
    {
        /// <summary>
        /// Size of the block.
        /// </summary>
        public const int BlockBitSize = 128;

        /// <summary>
        /// Size of a single key.
        /// </summary>
        public const int KeyBitSize = 256;

        /// <summary>
        /// Size of the salt.
        /// </summary>
        public const int SaltBitSize = 64;

        /// <summary>
        /// Count of iterations in the Rfc2898.
        /// </summary>
        public const int IterationCount = 10000;
    }
}
