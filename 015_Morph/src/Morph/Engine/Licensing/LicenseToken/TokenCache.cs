/*
 * Persists a license token as text in one file inside a cache folder. Writing creates the folder
 * first when it is missing, and both reading and writing turn any exception into false or None, so
 * callers never see I/O errors. Both path fields must be set before either method is used.
 */
using System;
using System.IO;
using Microsoft.FSharp.Core;

namespace Morph.Engine.Licensing.LicenseToken
{
    [Serializable]
    internal sealed class TokenCache : ITokenCache
    {
        internal string cacheFolderPath;

        internal string cachedTokenPath;

        /// <summary>
        /// Returns true only when the whole text was written; a failure to create the folder or to
        /// write the file gives false.
        /// </summary>
        bool ITokenCache.WriteToken(string a)
        {
            TokenCache tokenCache = this;
            bool flag;
            try
            {
                tokenCache.EnsureCacheFolderExists();
                File.WriteAllText(tokenCache.cachedTokenPath, a);
                flag = true;
            }
            catch (Exception)
            {
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// A missing file, an unreadable path or any other exception is reported as None instead of
        /// being thrown.
        /// </summary>
        FSharpOption<string> ITokenCache.ReadToken()
        {
            FSharpOption<string> fSharpOption;
            try
            {
                fSharpOption = FSharpOption<string>.Some(File.ReadAllText(cachedTokenPath));
            }
            catch (Exception)
            {
                fSharpOption = null;
            }
            return fSharpOption;
        }

        internal void EnsureCacheFolderExists()
        {
            if (!Directory.Exists(cacheFolderPath))
            {
                Directory.CreateDirectory(cacheFolderPath);
            }
        }
    }
}
