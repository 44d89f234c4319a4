/*
 * Builds a secret string of the requested length, rejecting lengths outside 2 to 9999 and handing
 * each character choice to CharPicker along with the shared character set.
 */
namespace Morph.Server.FSLogic.Services
{
    using System;
    using System.Security.Cryptography;
    using App.Connectors;
    using Morph.Server.FSLogic.Interfaces;

    [Serializable]
    public partial class CryptoSecretGenerator : ICryptoSecretGenerator
    {
        internal char[] chars;

        public string GenerateNewSecret(int charsCount)
        {
            // Both bounds are exclusive: a count of 1 or 10000 throws, while 2 and 9999 pass.
            if (charsCount <= 1 || charsCount >= 10000)
            {
                throw new ArgumentException("wrong range for charsCount", nameof(charsCount));

            }

            int charsLength = this.chars.Length;
            // A single one-byte buffer, reused for every position.
            byte[] buffer = new byte[1];

            char[] array = new char[charsCount];
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = CharPicker.PickChar(this, charsLength, buffer, i);
            }

            return new string(array);
        }
    }

}
