// The constructor of the key-content licence provider (src/KeyFileConfig.cs), which the licence
// provider factory builds for a key given as text, and the two workflows its interface members run.
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.FSContracts.LicensingTypes;
using Ply;

internal sealed partial class KeyFileConfig
{
    /// <summary>
    /// The key text stands as read key data with no file name, as a key given by content has none.
    /// </summary>
    internal KeyFileConfig(string keyFileContent)
    {
        keyFile = new ValueTuple<string, KeyFileResult>(string.Empty, KeyFileResult.NewKeyData(keyFileContent));
    }
}

[CompilationMapping(SourceConstructFlags.Module)]
internal static class acp
{
    /// <summary>Gives the key as the preview source.</summary>
    [Serializable]
    internal sealed class acq : FSharpFunc<Unit, Ply<LicensePreviewSource>>
    {
        public KeyFileConfig Provider;

        [DebuggerNonUserCode]
        internal acq(KeyFileConfig provider)
        {
            Provider = provider;
        }

        public override Ply<LicensePreviewSource> Invoke(Unit unitVar0) => TplPrimitives.ret(LicensePreviewSource.NewKeyFile(Provider.keyFile));
    }

    /// <summary>Gives the key as the licence source.</summary>
    [Serializable]
    internal sealed class acr : FSharpFunc<Unit, Ply<LicenseSource>>
    {
        public KeyFileConfig Provider;

        [DebuggerNonUserCode]
        internal acr(KeyFileConfig provider)
        {
            Provider = provider;
        }

        public override Ply<LicenseSource> Invoke(Unit unitVar0) => TplPrimitives.ret(LicenseSource.NewKeyFile(Provider.keyFile));
    }
}
