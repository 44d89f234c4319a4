namespace Morph.Engine.Licensing.Types
{
    using System.Threading;
    using System.Threading.Tasks;
    using Morph.FSContracts.LicensingTypes;

    /// <summary>
    /// Where the licence comes from (no licence, a key file, a key, a token from the server).
    /// </summary>
    public interface ILicenseProvider
    {
        /// <summary>Obtains the licence source that the licence check is made against.</summary>
        Task<LicenseSource> ObtainLicenseSourceAsync(CancellationToken cancellationToken);

        /// <summary>Obtains the source shown to the user before a licence is applied.</summary>
        Task<LicensePreviewSource> PreviewLicenseSourceAsync(CancellationToken cancellationToken);
    }

    /// <summary>
    /// A licence provider whose source can be fetched again (a token that expires and is renewed).
    /// </summary>
    public interface IRefreshableLicenseProvider : ILicenseProvider
    {
        /// <summary>Fetches the licence source anew instead of returning the one held.</summary>
        Task<LicenseSource> ObtainRefreshedLicenseSourceAsync(CancellationToken cancellationToken);
    }
}
