using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.DataServices;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts;
using Morph.FSContracts.LicensingTypes;
using System;
using System.Linq;

internal static class LicenseMapper
{
  /// <summary>
  /// This function takes a data tuple of some key that should be protected and a result of read attempt, 
  /// then it generates a string in a way to be not easily detected in binary files.
  /// </summary>
  internal static string HashKeyFile(System.ValueTuple<string, KeyFileResult> keyFile)
  {
    MurMurHash3 murMurHash3 = new MurMurHash3();
    // A read error is hashed as an empty key, so a failed read still yields a hash instead of
    // throwing.
    if (keyFile.Item2 is KeyFileResult.FileError)
      return murMurHash3.ComputeHash(string.Empty);
    return murMurHash3.ComputeHash(((KeyFileResult.KeyData) keyFile.Item2).Item);
  }

  internal static Tuple<CommandLineIdentity, FSharpResult<Decimal, Exception>> ServerInfoWithMemory(ServerEnvironmentInfo serverEnvironments)
  {
    return new Tuple<CommandLineIdentity, FSharpResult<Decimal, Exception>>(CommandLineIdentity.FromServerEnvironment(serverEnvironments), serverEnvironments.PhysicalMemoryInGb);
  }

  /// <summary>
  /// Command-line, dated-item and expired-item restrictions all enable every flag with no limit.
  /// The server kinds use their edition presets. Any other restriction type throws.
  /// </summary>
  internal static LicenseFeatures GetLicenseFeatures(Signing.LicenseRestriction restriction)
  {
    if (restriction is Signing.DatedRecord)
      return LicenseFeatures.ForServerEnterprise;
    if (restriction is Signing.DatedRecordAlt)
      return LicenseFeatures.ForServerForTeams;
    if (restriction is Signing.BasicServerLicense)
      return LicenseFeatures.ForServerBasic;
    if (restriction is Signing.CommandLineLicense)
      return new LicenseFeatures(true, true, true, true, true, true, true, (FSharpOption<ServerFeatures>) null);
    if (restriction is Signing.DatedItem)
      return new LicenseFeatures(true, true, true, true, true, true, true, (FSharpOption<ServerFeatures>) null);
    if (restriction is Signing.ExpiredItem)
      return new LicenseFeatures(true, true, true, true, true, true, true, (FSharpOption<ServerFeatures>) null);
    throw new Exception(StringLookup.LookupString(-1667711909));
  }

  /// <summary>
  /// Must stay in step with GetLicenseFeatures: each restriction type maps to one edition here and
  /// to one feature set there.
  /// </summary>
  internal static LicenseDetails GetLicenseDetails(Signing.LicenseRestriction restriction)
  {
    if (restriction is Signing.DatedRecord)
    {
      Signing.DatedRecord datedRecord = (Signing.DatedRecord) restriction;
      return LicenseDetails.NewServerEnterprise(datedRecord.ServerDetails);
    }
    if (restriction is Signing.DatedRecordAlt)
    {
      Signing.DatedRecordAlt datedRecordAlt = (Signing.DatedRecordAlt) restriction;
      return LicenseDetails.NewServerForTeams(datedRecordAlt.ServerDetails);
    }
    if (restriction is Signing.BasicServerLicense)
    {
      Signing.BasicServerLicense basicServerLicense = (Signing.BasicServerLicense) restriction;
      return LicenseDetails.NewServerBasic(basicServerLicense.ServerDetails);
    }
    if (restriction is Signing.CommandLineLicense)
    {
      Signing.CommandLineLicense commandLineLicense = (Signing.CommandLineLicense) restriction;
      return LicenseDetails.NewCommandLine(commandLineLicense.CommandLineDetails);
    }
    if (restriction is Signing.DatedItem)
    {
      Signing.DatedItem datedItem = (Signing.DatedItem) restriction;
      return LicenseDetails.NewProfessional(datedItem.ProfessionalDetails);
    }
    if (restriction is Signing.ExpiredItem)
    {
      Signing.ExpiredItem expiredItem = (Signing.ExpiredItem) restriction;
      return LicenseDetails.NewPlus(expiredItem.PlusDetails());
    }
    throw new Exception(StringLookup.LookupString(-1667711909));
  }

  /// <summary>
  /// Only the two public features are copied into the info. The full feature set travels beside it
  /// in the result.
  /// </summary>
  internal static LicenseResult BuildLicenseInfo(
  Signing.LicenseRestriction restriction,
  LicenseStorage.StoredLicense license,
  LicenseContext2 context)
  {
    LicenseFeatures features = LicenseMapper.GetLicenseFeatures(restriction);
    return LicenseResult.Create(new Morph.Engine.Licensing.Types.LicenseInfo(license.Customer, LicenseMapper.GetLicenseDetails(restriction), new LicensePublicFeatures(features.FirstPublicFeature, features.SecondPublicFeature), license.IsActive), features);
  }

  /// <summary>
  /// Checks the restriction against the kind of environment in the context. A command-line target
  /// needs a command-line licence, an activation context needs a desktop rule, and any other
  /// context is cast to an amount rule and needs a restriction entry. A mismatch ends in a system
  /// failure.
  /// </summary>
  internal static Signing.ValidationOutcome ValidateLicense(
  Signing.LicenseRestriction restriction,
  LicenseContext2 context)
  {
    FSharpOption<Signing.ValidationOutcome> fsharpOption;
    LicenseContext2 validationContext = context;
    if (validationContext is LicenseContext2.CommandLineTarget)
    {
      LicenseContext2.CommandLineTarget commandLineTarget = (LicenseContext2.CommandLineTarget) validationContext;
      if (restriction is Signing.CommandLineLicense commandLineLicense)
        fsharpOption = commandLineLicense.ValidateMachine(commandLineTarget.MachineVersion);
      else
        fsharpOption = Helper.systemfail<FSharpOption<Signing.ValidationOutcome>>(StringLookup.LookupString(-1667711882));
    }
    else if (validationContext is LicenseContext2.ActivationContext)
    {
      LicenseContext2.ActivationContext activationContext = (LicenseContext2.ActivationContext) validationContext;
      if (restriction is Signing.DesktopRule desktopRule)
        fsharpOption = desktopRule.Validate(activationContext.AccountVersion);
      else
        fsharpOption = Helper.systemfail<FSharpOption<Signing.ValidationOutcome>>(StringLookup.LookupString(-1667711882));
    }
    else
    {
      LicenseContext2.AmountRule amountRule = (LicenseContext2.AmountRule) validationContext;
      if (restriction is Signing.RestrictionEntry restrictionEntry)
        fsharpOption = ((Signing.ExpiringEntry) restrictionEntry).Validate(amountRule.ServerSpecs);
      else
        fsharpOption = Helper.systemfail<FSharpOption<Signing.ValidationOutcome>>(StringLookup.LookupString(-1667711882));
    }
    FSharpOption<Signing.ValidationOutcome> outcome = fsharpOption;
    // An empty validation result is also a failure, so callers always get an outcome or an
    // exception.
    if (outcome != null)
      return outcome.Value;
    return Helper.systemfail<Signing.ValidationOutcome>(StringLookup.LookupString(-1667711601));
  }

  /// <summary>
  /// Tries resolution with true first, which leads to licence info on success. Only if that finds
  /// nothing does it resolve again with false to learn why, and returns that reason as a validation
  /// error tagged with the source.
  /// </summary>
  internal static LicenseResult ResolveLicense(
  EnvironmentInfo environment,
  string source,
  LicenseStorage.StoredLicense license)
  {
    LicenseContext2 context = LicenseContext2.FromEnvironment(environment);
    FSharpOption<Signing.LicenseRestriction> fsharpOption1 = LicenseResolver.ResolveLicenseRestriction(true, context, license.Payload);
    if (fsharpOption1 != null)
      return LicenseMapper.BuildLicenseInfo(fsharpOption1.Value, license, context);
    FSharpOption<Signing.LicenseRestriction> fsharpOption2 = LicenseResolver.ResolveLicenseRestriction(false, context, license.Payload);
    Signing.ValidationOutcome validationOutcome;
    if (fsharpOption2 != null)
      validationOutcome = LicenseMapper.ValidateLicense(fsharpOption2.Value, context);
    else
      validationOutcome = Signing.ValidationOutcome.NotFound;
    ValidationError validationError = Signing.ValidationOutcome.ToValidationError(validationOutcome);
    return LicenseResult.Create(Morph.Engine.Licensing.Types.LicenseError.NewLicenseValidationError(validationError, license.Customer, FSharpOption<string>.Some(source)));
  }

  /// <summary>
  /// Keeps only the pack items that match this server's identity and memory reading. The memory is
  /// passed as a result, so a failed memory reading reaches the match check instead of stopping
  /// here.
  /// </summary>
  internal static LicensePack[] GetLicensePacks(ServerEnvironmentInfo serverEnvironment, LicenseStorage.StoredLicense license)
  {
    CommandLineIdentity identity = CommandLineIdentity.FromServerEnvironment(serverEnvironment);
    FSharpResult<Decimal, Exception> physicalMemoryInGb = serverEnvironment.PhysicalMemoryInGb;
    Tuple<CommandLineIdentity, FSharpResult<Decimal, Exception>> tuple = new Tuple<CommandLineIdentity, FSharpResult<Decimal, Exception>>(identity, physicalMemoryInGb);
    Signing.LicensePackItem[] source1 = ArrayModule.Filter<Signing.LicensePackItem>(new LicenseMapper.LicensePackFilter(tuple), license.Payload.PackItems);
    if (source1 == null)
      throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
    return source1.Select(item => item.Pack).ToArray<LicensePack>();
  }

  /// <summary>
  /// Same matching as GetLicensePacks, applied to the spaces pack items.
  /// </summary>
  internal static AdvancedSpacesPack[] GetAdvancedSpacesPacks(
  ServerEnvironmentInfo serverEnvironment,
  LicenseStorage.StoredLicense license)
  {
    CommandLineIdentity identity = CommandLineIdentity.FromServerEnvironment(serverEnvironment);
    FSharpResult<Decimal, Exception> physicalMemoryInGb = serverEnvironment.PhysicalMemoryInGb;
    Tuple<CommandLineIdentity, FSharpResult<Decimal, Exception>> tuple = new Tuple<CommandLineIdentity, FSharpResult<Decimal, Exception>>(identity, physicalMemoryInGb);
    Signing.AdvancedSpacesPackItem[] source1 = ArrayModule.Filter<Signing.AdvancedSpacesPackItem>(new LicenseMapper.AdvancedSpacesPackFilter(tuple), license.Payload.SpacesPackItems);
    if (source1 == null)
      throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
    return source1.Select(item => item.SpacesPack).ToArray<AdvancedSpacesPack>();
  }

  /// <summary>
  /// Filter predicate for the F# array filter. It holds the server identity and memory pair so each
  /// item can be matched against it.
  /// </summary>
  internal sealed class LicensePackFilter : FSharpFunc<Signing.LicensePackItem, bool>
  {
    public Tuple<CommandLineIdentity, FSharpResult<Decimal, Exception>> ServerEnvironment;

    internal LicensePackFilter(Tuple<CommandLineIdentity, FSharpResult<Decimal, Exception>> serverEnvironment)
    {
      this.ServerEnvironment = serverEnvironment;
    }

    public override bool Invoke(Signing.LicensePackItem item)
    {
      return item.Matches(this.ServerEnvironment);
    }
  }

  /// <summary>
  /// Spaces-pack version of the same predicate.
  /// </summary>
  internal sealed class AdvancedSpacesPackFilter : FSharpFunc<Signing.AdvancedSpacesPackItem, bool>
  {
    public Tuple<CommandLineIdentity, FSharpResult<Decimal, Exception>> ServerEnvironment;

    internal AdvancedSpacesPackFilter(Tuple<CommandLineIdentity, FSharpResult<Decimal, Exception>> serverEnvironment)
    {
      this.ServerEnvironment = serverEnvironment;
    }

    public override bool Invoke(Signing.AdvancedSpacesPackItem item)
    {
      return item.Matches(this.ServerEnvironment);
    }
  }
}
