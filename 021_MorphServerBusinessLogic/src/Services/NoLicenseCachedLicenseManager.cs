using System;
using System.IO;
using System.Threading.Tasks;
using Morph.Engine.Licensing;
using Morph.Engine.Licensing.Types;
using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Stand-in for CachedLicenseManager (kept out with the dynamic licensing it counts the catalog spaces
    /// with, under the licensing rule). It answers as CachedLicenseManager does for a server without a key
    /// file: the key of no key file (ICachedLicenseKeyBuilder.LoadLicenseKey with no path: no content,
    /// the no-licence context) evaluated by the engine's licensing module, whose refusal is the licence
    /// status. It reads no key file and makes no key: a reload changes nothing; the debug info and key hash, which
    /// the licensing module makes (kept out), and the signature, which only the dynamic licensing reads (kept out),
    /// are not given.
    /// </summary>
    public class NoLicenseCachedLicenseManager : ICachedLicenseManager
    {
        /// <summary>
        /// The pack count the licence manager takes for "unlimited" (CachedLicenseManager).
        /// </summary>
        private const int UnlimitedPackCount = 100000;

        private readonly EvaluatedServerLicense _evaluatedServerLicense;

        public NoLicenseCachedLicenseManager(ICachedLicenseKeyBuilder cachedLicenseKeyBuilder)
        {
            var noLicenseKey = cachedLicenseKeyBuilder.LoadLicenseKey(null);
            var licenseResult = LicensingModule.ResolveLicenseForServer(noLicenseKey.LicenseContext);
            if (licenseResult is not LicenseResultForServer.Error error)
            {
                throw new InvalidOperationException("A server without a licence key resolved to a licence.");
            }

            var validationResult = LicenseValidationResult.Fail(Morph.Engine.Licensing.LicensingHelpers.GetErrorMessage(error.Item),
                new[] { Morph.Engine.Licensing.LicensingHelpers.GetErrorDetails(error.Item, noLicenseKey.LicenseContext.EnvironmentInfo) });
            _evaluatedServerLicense = new EvaluatedServerLicense(noLicenseKey, licenseResult, validationResult);
        }

        public string GetSignature() => throw new NotSupportedException("The server signature is read only by the dynamic licensing, kept out.");

        public string GetDebugInfo() => throw new NotSupportedException("The key debug info is made by the licensing module, kept out.");

        public LicenseValidationResult CurrentLicenseStatus() => _evaluatedServerLicense.LicenseValidationResult;

        public EvaluatedServerLicense GetEvaluatedServerLicense() => _evaluatedServerLicense;

        public void ReloadLicenseKey()
        {
        }

        public Task InitAsync() => Task.CompletedTask;

        public string GetLicenseHash() => throw new NotSupportedException("The key hash is made by the licensing module, kept out.");

        public Stream GetLicenseContent() => new MemoryStream(_evaluatedServerLicense.LicenseKey.Content);

        public int FeatureUnlimitedConstant => UnlimitedPackCount;
    }
}
