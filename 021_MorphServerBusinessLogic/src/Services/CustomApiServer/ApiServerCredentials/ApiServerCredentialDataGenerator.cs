/*
 * Creates a new API credential from 32 random bytes encoded by
 * ConvertHelper.ToBase64StringUrlSafe, with a dot inserted after the sixth character. The hash is
 * SHA-256 over that dotted text's UTF-8 bytes and is stored with the six-character hint. The
 * dotted secret is returned alongside the stored data for the caller.
 */
using Morph.Server.BusinessLogic.Helper;
using Morph.CSContracts.Util;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiServerAuthentication;
using System.Security.Cryptography;
using System.Text;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiServerCredentials
{
    public class ApiServerCredentialDataGenerator : IApiServerCredentialDataGenerator
    {
        public ApiServerCredentialRawData GenerateNew()
        {
            using (var sha1 = SHA256.Create())
            {
                string secretCode = ConvertHelper.ToBase64StringUrlSafe(RandomNumberGenerator.GetBytes(32));
                // Thirty-two bytes encode to over forty characters, so taking six stays in range.
                string keyHint = secretCode.Substring(0, 6);
                string secretCodeHyphenated = secretCode.Insert(6, ".");
                byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(secretCodeHyphenated));

                var credentialData = new ApiServerCredentialData(keyHint, hash);

                return new ApiServerCredentialRawData(secretCodeHyphenated, credentialData);
            }
        }
    }
}
