/*
 * Holds one process-wide engine licensing service as an F# option kept in
 * LicenseWorkflows2.PreviewCache, and hands it out to callers. Initialize builds the service from
 * the environment info, refresh interval and a provider factory made from the same environment
 * info. ReInitialize disposes any stored service before storing a new one. GetInstance and
 * GetCurrentService only read the stored option, so one of the initializers has to run before
 * either getter is called.
 */
using System;
using Microsoft.FSharp.Core;

namespace Morph.Engine.Licensing
{
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class LicensingService {
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpOption<IEngineLicensingService> CurrentService { get => LicenseWorkflows2.PreviewCache; set => LicenseWorkflows2.PreviewCache = value; }
    [CompilationArgumentCounts(new[] { 1, 1 })]
    public static ILicensingService Initialize(TimeSpan refreshInterval, Morph.FSContracts.LicensingTypes.EnvironmentInfo environmentInfo) {
      // A stored service sends this call to systemfail; replacing a service is ReInitialize's job.
      if (CurrentService != null)
        Morph.FSContracts.Helper.systemfail<Unit>(StringLookup.LookupString(-1667717117));
      var license = new global::LicensingService(environmentInfo, refreshInterval, new LicenseProviderFactory(environmentInfo));
      CurrentService = FSharpOption<IEngineLicensingService>.Some(license);
      return license;
}
    [CompilationArgumentCounts(new[] { 1, 1 })]
    public static ILicensingService ReInitialize(TimeSpan refreshInterval, Morph.FSContracts.LicensingTypes.EnvironmentInfo environmentInfo) {
      // The old service is disposed before the new one is built and stored, so its resources are
      // not held alongside the replacement's.
      if (CurrentService != null)
        CurrentService.Value.Dispose();
      IEngineLicensingService license = new global::LicensingService(environmentInfo, refreshInterval, new LicenseProviderFactory(environmentInfo));
      CurrentService = FSharpOption<IEngineLicensingService>.Some(license);
      return license;
}
    /// <summary>
    /// The type pattern fails on null (None), so a call before initialization goes to systemfail.
    /// This getter and GetCurrentService return the same object and differ only in the interface
    /// type they return.
    /// </summary>
    public static ILicensingService GetInstance() => (CurrentService is FSharpOption<IEngineLicensingService> v) ? (v.Value) : (Morph.FSContracts.Helper.systemfail<ILicensingService>(StringLookup.LookupString(-1667717075)));
    internal static IEngineLicensingService GetCurrentService() => (CurrentService is FSharpOption<IEngineLicensingService> v) ? (v.Value) : (Morph.FSContracts.Helper.systemfail<IEngineLicensingService>(StringLookup.LookupString(-1667717075)));
  }
}
