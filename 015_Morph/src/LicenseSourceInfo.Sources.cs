// The constructor of the key-file licence provider (src/LicenseSourceInfo.cs), which the licence
// provider factory builds for a key file path, and the three workflows its interface members run.
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.FSContracts.LicensingTypes;
using Ply;

internal sealed partial class LicenseSourceInfo
{
    internal LicenseSourceInfo(string licensePath)
    {
        LicensePath = licensePath;
    }
}

[CompilationMapping(SourceConstructFlags.Module)]
internal static class LicenseSourceFactories
{
    /// <summary>
    /// Reads the key file for a preview; the cache of the licence in use is left as it is.
    /// </summary>
    [Serializable]
    internal sealed class KeyFilePreviewFromSource : FSharpFunc<Unit, Ply<LicensePreviewSource>>
    {
        public LicenseSourceInfo Source;

        [DebuggerNonUserCode]
        internal KeyFilePreviewFromSource(LicenseSourceInfo source)
        {
            Source = source;
        }

        public override Ply<LicensePreviewSource> Invoke(Unit unitVar0) => TplPrimitives.ret(LicensePreviewSource.NewKeyFile(Source.ReadLicenseFile()));
    }

    /// <summary>
    /// Rereads the key file (a key replaced on disk is seen) and caches what it read.
    /// </summary>
    [Serializable]
    internal sealed class KeyFileLicenseFromSource : FSharpFunc<Unit, Ply<LicenseSource>>
    {
        public LicenseSourceInfo Source;

        [DebuggerNonUserCode]
        internal KeyFileLicenseFromSource(LicenseSourceInfo source)
        {
            Source = source;
        }

        public override Ply<LicenseSource> Invoke(Unit unitVar0) => TplPrimitives.ret(LicenseSource.NewKeyFile(Source.LoadAndCacheLicense()));
    }

    /// <summary>
    /// The key file as last read; the file is read (and cached) only when nothing is cached yet.
    /// </summary>
    [Serializable]
    internal sealed class CachedKeyFileLicenseFromSource : FSharpFunc<Unit, Ply<LicenseSource>>
    {
        public LicenseSourceInfo Source;

        [DebuggerNonUserCode]
        internal CachedKeyFileLicenseFromSource(LicenseSourceInfo source)
        {
            Source = source;
        }

        public override Ply<LicenseSource> Invoke(Unit unitVar0)
        {
            FSharpOption<ValueTuple<string, KeyFileResult>> cached = Source.CachedLicense;
            return TplPrimitives.ret(LicenseSource.NewKeyFile(cached != null ? cached.Value : Source.LoadAndCacheLicense()));
        }
    }
}
