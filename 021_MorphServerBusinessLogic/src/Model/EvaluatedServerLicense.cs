using Morph.Engine.Licensing.Types;

namespace Morph.Server.BusinessLogic.Model
{
    /// <summary>
    /// A cached licence key with what the licensing engine made of it and the result shown to
    /// users and features.
    /// </summary>
    public class EvaluatedServerLicense
    {
        public EvaluatedServerLicense(CachedLicenseKey licenseKey, LicenseResultForServer licenseResult, LicenseValidationResult licenseValidationResult)
        {
            LicenseKey = licenseKey;
            LicenseResult = licenseResult;
            LicenseValidationResult = licenseValidationResult;
        }

        public CachedLicenseKey LicenseKey { get; }

        public LicenseResultForServer LicenseResult { get; }

        public LicenseValidationResult LicenseValidationResult { get; }
    }
}
