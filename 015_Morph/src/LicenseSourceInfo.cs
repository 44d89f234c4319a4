/*
 * Provides license sources from a key file found at LicensePath. Each of the three provider
 * methods runs a LicenseSourceFactories job over this instance as a task. ReadLicenseFile reads
 * the file, and LoadAndCacheLicense reads it and keeps the result.
 */
#pragma warning disable
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.FSharp.Core;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts.LicensingTypes;

[Serializable]
[CompilationMapping(SourceConstructFlags.ObjectType)]
internal sealed partial class LicenseSourceInfo : IRefreshableLicenseProvider
{
    // Fields
    internal string LicensePath;

    /// <summary>
    /// Null (None) until LoadAndCacheLicense first runs. After that it holds the result of the most
    /// recent read.
    /// </summary>
    internal FSharpOption<ValueTuple<string, KeyFileResult>> CachedLicense;

    Task<LicensePreviewSource> ILicenseProvider.PreviewLicenseSourceAsync(CancellationToken cancellationToken)
    {
        return Ply.TplPrimitives.runAsTask(
            new LicenseSourceFactories.KeyFilePreviewFromSource(this));
    }

    Task<LicenseSource> IRefreshableLicenseProvider.ObtainRefreshedLicenseSourceAsync(CancellationToken cancellationToken)
    {
        return Ply.TplPrimitives.runAsTask(new LicenseSourceFactories.KeyFileLicenseFromSource(this));
    }

    Task<LicenseSource> ILicenseProvider.ObtainLicenseSourceAsync(CancellationToken cancellationToken)
    {
        return Ply.TplPrimitives.runAsTask(new LicenseSourceFactories.CachedKeyFileLicenseFromSource(this));
    }

    // Methods
    internal ValueTuple<string, KeyFileResult> ReadLicenseFile()
    {
        return Morph.CSContracts.Util.LicensingUtil.LoadLicenseFromFile(LicensePath);
    }

    internal ValueTuple<string, KeyFileResult> LoadAndCacheLicense()
    {
        LicenseSourceInfo info = this;
        CachedLicense =
            new FSharpOption<ValueTuple<string, KeyFileResult>>(
                info.ReadLicenseFile());
        // Each call reads the file again and replaces the cache, even when a value is already
        // stored, then returns the new value.
        return CachedLicense.Value;
    }
}
