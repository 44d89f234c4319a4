using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Makes a cached licence key from a key file or from key bytes.
    /// </summary>
    public interface ICachedLicenseKeyBuilder
    {
        CachedLicenseKey BuildFromContent(string virtKeyPath, byte[] licenseContent);

        CachedLicenseKey LoadLicenseKey(string licenseKeyPath);
    }
}
