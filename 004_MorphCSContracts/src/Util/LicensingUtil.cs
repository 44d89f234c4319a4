using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.FSharp.Core;
using Morph.FSContracts.LicensingTypes;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// What a licence is checked against on this machine: the user account and the environment of the
    /// desktop (and of the command-line runner, which uses the desktop licence).
    /// </summary>
    public static class LicensingUtil
    {
        /// <summary>
        /// The account the licence is given to: "DOMAIN\user".
        /// </summary>
        public static string GetUserLogonName()
        {
            return Environment.UserDomainName + "\\" + Environment.UserName;
        }

        /// <summary>
        /// A short hex hash of the logon name (SHA-256, first 8 bytes), for file names that must differ per user.
        /// </summary>
        public static string GetUserLogonNameHash()
        {
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(GetUserLogonName().ToLowerInvariant()));
            return Convert.ToHexString(hash, 0, 8).ToLowerInvariant();
        }

        /// <summary>
        /// The desktop environment of this machine and user, for the given application version; environmentInfo
        /// names the campaign, if any. Licence tokens are cached in the user's local application data.
        /// </summary>
        public static EnvironmentInfo GetDesktopEnvironmentInfo(string appVersion, string environmentInfo)
        {
            var tokenCachePath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
                "TordaNix",
                "Licensing");
            var campaign = string.IsNullOrEmpty(environmentInfo) ? FSharpOption<string>.None : FSharpOption<string>.Some(environmentInfo);
            return EnvironmentInfo.NewDesktop(new DesktopEnvironmentInfo(
                Environment.UserName,
                Environment.UserDomainName,
                Version.Parse(appVersion),
                tokenCachePath,
                campaign,
                Environment.MachineName));
        }

        /// <summary>
        /// The server environment of this machine for the given product id (the server's id in its
        /// settings): the domain, the machine, the product id and the memory the process can use, in GB.
        /// </summary>
        public static EnvironmentInfo GetServerEnvironmentInfo(string productId)
        {
            FSharpResult<decimal, Exception> memory;
            try
            {
                memory = FSharpResult<decimal, Exception>.NewOk(Math.Round(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (decimal)(1L << 30), 1));
            }
            catch (Exception ex)
            {
                memory = FSharpResult<decimal, Exception>.NewError(ex);
            }
            return EnvironmentInfo.NewServer(new ServerEnvironmentInfo(Environment.UserDomainName, Environment.MachineName, productId, memory));
        }

        /// <summary>
        /// Reads a licence key file: the path as given, and the key text, or why it could not be read (a file
        /// not of the licence key extension, ".key"; a file that is not there; a file that cannot be read).
        /// </summary>
        public static ValueTuple<string, KeyFileResult> LoadLicenseFromFile(string path)
        {
            KeyFileResult result;
            if (!string.Equals(Path.GetExtension(path), LicenseKeyFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                result = KeyFileResult.NewFileError(KeyFileError.WrongExtension);
            }
            else if (!File.Exists(path))
            {
                result = KeyFileResult.NewFileError(KeyFileError.Missing);
            }
            else
            {
                try
                {
                    result = KeyFileResult.NewKeyData(File.ReadAllText(path));
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is System.Security.SecurityException)
                {
                    result = KeyFileResult.NewFileError(KeyFileError.NewNotAccessible(e));
                }
            }
            return new ValueTuple<string, KeyFileResult>(path, result);
        }

        /// <summary>
        /// The licence context of the server: the key file at the path (read as LoadLicenseFromFile reads it)
        /// in the server environment of this machine for the product id.
        /// </summary>
        public static LicenseContext GetServerLicenseContext(string path, string productId)
        {
            return LicenseContext.NewLicenseContext((LicenseSource.NewKeyFile(LoadLicenseFromFile(path)), GetServerEnvironmentInfo(productId)));
        }

        /// <summary>
        /// The extension of licence key files (the desktop's licence manager saves keys as "License_*.key").
        /// </summary>
        private const string LicenseKeyFileExtension = ".key";
    }
}
