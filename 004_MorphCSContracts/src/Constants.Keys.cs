namespace Morph.CSContracts
{
    public static partial class Constants
    {
        /// <summary>
        /// Type of the encrypted container a repository's private write (RSA) key is stored in.
        /// </summary>
        public const string WriteAccessRsa = "WRITE_ACCESS_RSA";
    }
}
