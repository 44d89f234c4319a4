[global::System.Serializable]
[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
internal sealed partial class KeyFileConfig : global::Morph.Engine.Licensing.Types.ILicenseProvider
{
    /// <summary>
    /// Pairs a string with a key-file result; the state objects built in both methods below receive
    /// this instance and so can reach it.
    /// </summary>
    internal global::System.ValueTuple<string, global::Morph.FSContracts.LicensingTypes.KeyFileResult> keyFile;

    /// <summary>
    /// Returns a task produced by Ply's runAsTask from a state object constructed over this
    /// instance; the preview work itself runs inside that object.
    /// </summary>
    global::System.Threading.Tasks.Task<global::Morph.FSContracts.LicensingTypes.LicensePreviewSource> global::Morph.Engine.Licensing.Types.ILicenseProvider.PreviewLicenseSourceAsync(global::System.Threading.CancellationToken cancellationToken)
    {
        return global::Ply.TplPrimitives.runAsTask<global::Morph.FSContracts.LicensingTypes.LicensePreviewSource>(new global::acp.acq(this));
    }

    /// <summary>
    /// Same pattern as the preview method, but yields the full license source through a separate
    /// state object.
    /// </summary>
    global::System.Threading.Tasks.Task<global::Morph.FSContracts.LicensingTypes.LicenseSource> global::Morph.Engine.Licensing.Types.ILicenseProvider.ObtainLicenseSourceAsync(global::System.Threading.CancellationToken cancellationToken)
    {
        return global::Ply.TplPrimitives.runAsTask<global::Morph.FSContracts.LicensingTypes.LicenseSource>(new global::acp.acr(this));
    }
}
