// The fixed-source licence provider that stood in CSUtils.cs beside the e-mail helpers, moved here unchanged
// (the e-mail helpers there use types the tree does not have and stay out of the build).
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Both sources are produced by workflow objects that receive this provider; the cancellation token
/// is not passed to them.
/// </summary>
internal sealed partial class LicenseProvider : Morph.Engine.Licensing.Types.ILicenseProvider
{
    internal Morph.FSContracts.LicensingTypes.LicensePreviewSource PreviewSource;
    internal Morph.FSContracts.LicensingTypes.LicenseSource LicenseSource;

    Task<Morph.FSContracts.LicensingTypes.LicensePreviewSource> Morph.Engine.Licensing.Types.ILicenseProvider.PreviewLicenseSourceAsync(CancellationToken cancellationToken)
    {
        return Ply.TplPrimitives.runAsTask<Morph.FSContracts.LicensingTypes.LicensePreviewSource>(new ib.LicensePreviewWorkflow(this));
    }

    Task<Morph.FSContracts.LicensingTypes.LicenseSource> Morph.Engine.Licensing.Types.ILicenseProvider.ObtainLicenseSourceAsync(CancellationToken cancellationToken)
    {
        return Ply.TplPrimitives.runAsTask<Morph.FSContracts.LicensingTypes.LicenseSource>(new ib.LicenseObtainWorkflow(this));
    }
}
