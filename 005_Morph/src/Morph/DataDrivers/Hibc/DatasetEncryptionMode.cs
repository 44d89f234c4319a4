namespace Morph.DataDrivers.Hibc
{
    /// <summary>
    /// Transparent Data Encryption type choice
    /// </summary>
    public enum DatasetEncryptionMode
    {
        /// <summary>
        /// Dataset is not encrypted.
        /// </summary>
        None,

        /// <summary>
        /// Dataset is partly encrypted.
        /// </summary>
        Partial,

        /// <summary>
        /// Dataset is fully encrypted.
        /// </summary>
        Full
    }
}
