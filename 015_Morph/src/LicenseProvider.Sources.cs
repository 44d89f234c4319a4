// The constructor of the fixed-source licence provider (src/CSUtils.cs) and the two workflows its
// interface members run; the license provider factory builds it for "no licence".
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.FSContracts.LicensingTypes;
using Ply;

internal sealed partial class LicenseProvider
{
    internal LicenseProvider(LicenseSource licenseSource, LicensePreviewSource previewSource)
    {
        LicenseSource = licenseSource;
        PreviewSource = previewSource;
    }
}

[CompilationMapping(SourceConstructFlags.Module)]
internal static class ib
{
    /// <summary>
    /// Gives the preview source the provider was made with.
    /// </summary>
    [Serializable]
    internal sealed class LicensePreviewWorkflow : FSharpFunc<Unit, Ply<LicensePreviewSource>>
    {
        public LicenseProvider Provider;

        [DebuggerNonUserCode]
        internal LicensePreviewWorkflow(LicenseProvider provider)
        {
            Provider = provider;
        }

        public override Ply<LicensePreviewSource> Invoke(Unit unitVar0) => TplPrimitives.ret(Provider.PreviewSource);
    }

    /// <summary>
    /// Gives the licence source the provider was made with.
    /// </summary>
    [Serializable]
    internal sealed class LicenseObtainWorkflow : FSharpFunc<Unit, Ply<LicenseSource>>
    {
        public LicenseProvider Provider;

        [DebuggerNonUserCode]
        internal LicenseObtainWorkflow(LicenseProvider provider)
        {
            Provider = provider;
        }

        public override Ply<LicenseSource> Invoke(Unit unitVar0) => TplPrimitives.ret(Provider.LicenseSource);
    }
}
