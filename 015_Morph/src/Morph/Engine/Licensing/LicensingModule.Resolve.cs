using System;
using Microsoft.FSharp.Core;

namespace Morph.Engine.Licensing
{
  [CompilationRepresentation(CompilationRepresentationFlags.ModuleSuffix)]
  [CompilationMapping(SourceConstructFlags.Module)]
  public static partial class LicensingModule {
    internal static LicenseOutcome ResolveLicenseState(Morph.FSContracts.LicensingTypes.LicenseContext licenseContext) => LicenseChecker.GetLicenseInfo(licenseContext);
    public static Morph.Engine.Licensing.Types.LicenseResultForClients ResolveLicenseForClients(Morph.FSContracts.LicensingTypes.LicenseContext licenseContext) => LicenseChecker.GetLicenseResultForClients(licenseContext);
    public static Morph.Engine.Licensing.Types.LicenseResultForServer ResolveLicenseForServer(Morph.FSContracts.LicensingTypes.LicenseContext licenseContext) => LicenseChecker.GetLicenseResultForServer(licenseContext);
    [CompilationArgumentCounts(new[] { 1, 1 })]
    internal static Tuple<LicenseOutcome, Morph.Engine.Licensing.Types.LicenseResultForClients> ResolveLicenseStateWithDemo(Morph.FSContracts.LicensingTypes.LicenseContext licenseContext, Morph.Engine.Licensing.Types.IDemoLicenseDataStorage demoStorage) => LicenseChecker.EvaluateLicenseForClients(licenseContext, demoStorage);
    /// <summary>
    /// Pack lookups report failure as an Error case with a message rather than an empty array.
    /// </summary>
    public static FSharpResult<Morph.Engine.Licensing.Types.LicensePack[], string> ResolveLicensePacks(Morph.FSContracts.LicensingTypes.LicenseContext licenseContext) => LicenseChecker.GetLicensePacks(licenseContext);
    public static FSharpResult<Morph.Engine.Licensing.Types.AdvancedSpacesPack[], string> ResolveAdvancedSpacesPacks(Morph.FSContracts.LicensingTypes.LicenseContext licenseContext) => LicenseChecker.GetAdvancedSpacesPacks(licenseContext);
  }
}
