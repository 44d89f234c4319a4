using Morph.CSContracts.Util;

namespace Morph.CSContracts.ProjectSignatures
{
    /// <summary>
    /// Hashing helpers for signed content; callers use them as plain calls and as string extensions.
    /// </summary>
    public static class HashHelper
    {
        /// <summary>
        /// The SHA-256 hash of the text's UTF-8 bytes, as lowercase hexadecimal.
        /// </summary>
        public static string ComputeSha256Hash(this string text)
        {
            return CryptoUtil.ComputeSha256Hash(text);
        }
    }
}
