using System.IO;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Holds the server's licence key as last read from disk and the result of evaluating it.
    /// </summary>
    public interface ICachedLicenseManager
    {
        /// <summary>
        /// The signature of this server's environment, for requesting a key.
        /// </summary>
        string GetSignature();

        string GetDebugInfo();

        LicenseValidationResult CurrentLicenseStatus();

        EvaluatedServerLicense GetEvaluatedServerLicense();

        /// <summary>
        /// Reads the key file named in the settings again and evaluates it.
        /// </summary>
        void ReloadLicenseKey();

        /// <summary>
        /// Reads and evaluates the key file for the first time.
        /// </summary>
        Task InitAsync();

        string GetLicenseHash();

        Stream GetLicenseContent();

        /// <summary>
        /// The pack count that stands for "unlimited".
        /// </summary>
        int FeatureUnlimitedConstant { get; }
    }
}
