using Newtonsoft.Json;
using Microsoft.FSharp.Core;

namespace Morph.Engine.Licensing.LicenseToken
{
    /// <summary>
    /// Defines a contract for a token cache - a class that is able to store and retrieve an encrypted license token.
    /// </summary>
    internal interface ITokenCache
    {
        /// <summary>
        /// Attempt to write a token to the cache.
        /// </summary>
        /// <param name="token">The new token to store.</param>
        /// <returns>True if the token was written to cache, otherwise false.</returns>
        bool WriteToken(string token);

        /// <summary>
        /// Read the token from cache.
        /// </summary>
        FSharpOption<string> ReadToken();
    }
}
