/*
 * Picks one character from the generator's character set using a cryptographically random byte.
 */
using Morph.Server.FSLogic.Services;
using System.Security.Cryptography;

namespace App.Connectors
{
    internal static class CharPicker
    {
        internal static char PickChar(CryptoSecretGenerator generator, int sz, byte[] randomNumber, int unused)
        {
            RandomNumberGenerator.Fill(randomNumber);
            var a = randomNumber[0];

            // The byte (0–255) modulo sz picks the index, e.g. 200 % 62 = 14.
            return generator.chars[a % sz];
        }
    }
}
