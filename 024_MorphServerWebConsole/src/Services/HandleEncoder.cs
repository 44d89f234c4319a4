/*
 * Turns a content model into an opaque Handle and back. The model is serialized to JSON and
 * encrypted with a key made from a fresh random prefix, a dot and this instance's salt. The prefix
 * stays in clear text before the first dot of the handle. Decoding splits the handle at that dot
 * and rebuilds the same key, so decoding depends on the salt of the instance that made the handle.
 */
using System;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.WebConsole.Helper;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.WebConsole.Models;


namespace Morph.Server.WebConsole.Services
{
    public class HandleEncoder:IHandleEncoder
    {
        /// <summary>
        /// The salt is generated per instance, so handles made by another instance are encrypted
        /// with a different key.
        /// </summary>
        private string Salt = CryptoHelper.GenerateBase64UrlCryptoString(20);
        
        public Handle EncodeModel(IHandeEncodedContentModel contentModel)
        {
            // The random prefix gives each encoding of the same model a different key and handle
            // value.
            var unsecuredPart = CryptoHelper.GenerateBase64UrlCryptoString(10);
            var encrypted = StringProtector.Encrypt(
                JsonHelper.Serizalize(contentModel), unsecuredPart + "." + this.Salt);
            
            return new Handle(unsecuredPart+"."+encrypted);
        }

        public T DecodeHandle<T>(Handle handle)
            where T : IHandeEncodedContentModel
        {
            if (handle == null)
            {
                throw new ArgumentNullException(nameof(handle));
            }
            var valueStr = handle.Value;
            var dotPos = valueStr.IndexOf(".", StringComparison.Ordinal);
            // The handle needs a non-empty prefix and something after the first dot. For example,
            // "abc." or ".xyz", or a value with no dot, falls through to the exception.
            if (dotPos > 0 && valueStr.Length > dotPos + 1)
            {
                var unsecuredPart = valueStr.Substring(0, dotPos);
                var encrypted = valueStr.Substring(dotPos + 1);
                return JsonHelper.Deserialize<T>(StringProtector.Decrypt(
                    encrypted, unsecuredPart + "." + Salt));
            }

            throw new Exception("Wrong placeholder");
        }
    }
}
