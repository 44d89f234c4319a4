/*
 * Builds plain-text diagnostic reports about licensing state. It turns licensing union values,
 * environment data and signed restrictions into text whose literal parts come from
 * StringLookup.LookupString ids. DescribeFullLicense derives a LicenseContext2 from the
 * environment and joins, in a fixed order, the outcome, client-license, environment, today's-date
 * and license-source sections. The source section descends through token or key-file results into
 * DescribeLicenseReport, which writes each stored restriction with DescribeValidationItem and then
 * DescribeValidationRule; the rule details compare restriction fields with the context through
 * DescribeComparison and DescribeValidationMatch. The methods keep no state, so each call
 * recomputes its text and each date check reads the local clock anew.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.Engine.Licensing;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts.LicensingTypes;

internal static class LicenseReportFormatter {

  [System.Diagnostics.DebuggerNonUserCodeAttribute()]
  internal static string DefaultText() {
    return StringLookup.LookupString(-1667723669);
  }

  /// <summary>
  /// Chooses text by the F# union Tag: each listed tag casts to its case, reads the one payload
  /// field and appends it to a case-specific looked-up prefix. Dates use the shared format id
  /// -1667723299, which every formatted date in this class also uses, so one change there alters
  /// all date output. Any tag without a case, including 0, falls through to the final lookup.
  /// </summary>
  internal static string DescribeLicenseDetails(LicenseDetails v) {
    switch(v.Tag) {
      case 1: {
        LicenseDetails.Plus plus = (LicenseDetails.Plus) v;
        Version version = plus.mhl;
        // Version.ToString() prints only the defined components, so a two-part version appears as
        // 1.2 and a four-part one as 1.2.3.4.
        return StringLookup.LookupString(-1667723361) + version.ToString();
      }
      case 2: {
        LicenseDetails.Professional professional = (LicenseDetails.Professional) v;
        DateTime date = professional.mhm;
        return StringLookup.LookupString(-1667723340) + date.ToString(StringLookup.LookupString(-1667723299));
      }
      case 3: {
        LicenseDetails.CommandLine commandLine = (LicenseDetails.CommandLine) v;
        CommandLineWorkerRestriction restriction = commandLine.mhk;
        // Only ExpirtationDate is tested here; any other restriction is handled as MaxVersion by
        // the cast in the else branch.
        if(restriction is CommandLineWorkerRestriction.ExpirtationDate) {
          CommandLineWorkerRestriction.ExpirtationDate expiration = (CommandLineWorkerRestriction.ExpirtationDate) restriction;
          DateTime date = expiration.mgd;
          return StringLookup.LookupString(-1667723291) + date.ToString(StringLookup.LookupString(-1667723299));
        }
        else {
          CommandLineWorkerRestriction.MaxVersion maxVersion = (CommandLineWorkerRestriction.MaxVersion) restriction;
          Version version = maxVersion.mge;
          return StringLookup.LookupString(-1667723323) + version.ToString();
        }
      }
      case 4: {
        LicenseDetails.ServerEnterprise enterprise = (LicenseDetails.ServerEnterprise) v;
        DateTime date = enterprise.mho;
        return StringLookup.LookupString(-1667723507) + date.ToString(StringLookup.LookupString(-1667723299));
      }
      case 5: {
        LicenseDetails.ServerForTeams teams = (LicenseDetails.ServerForTeams) v;
        DateTime date = teams.mhp;
        return StringLookup.LookupString(-1667723425) + date.ToString(StringLookup.LookupString(-1667723299));
      }
      case 6: {
        LicenseDetails.ServerBasic basic = (LicenseDetails.ServerBasic) v;
        DateTime date = basic.mhn;
        return StringLookup.LookupString(-1667723416) + date.ToString(StringLookup.LookupString(-1667723299));
      }
    }
    return StringLookup.LookupString(-1667723376);
  }

  /// <summary>
  /// Uses two levels of dispatch: the outer Tag picks the error family and an inner Tag picks the
  /// specific error. The key, token and validation families each have their own fallback lookup,
  /// and unlisted outer tags get one overall fallback. Cases that carry an exception append only
  /// its Message, except PhysicalMemoryUnknown.
  /// </summary>
  internal static string DescribeLicenseError(LicenseError v) {
    switch(v.Tag) {
      case 1: {
        LicenseError.LicenseInternalError internalError = (LicenseError.LicenseInternalError) v;
        Exception exception = internalError.mia;
        return StringLookup.LookupString(-1667725137) + exception.Message;
      }
      case 2: {
        LicenseError.LicenseKeyError licenseKeyError = (LicenseError.LicenseKeyError) v;
        KeyError keyError = licenseKeyError.mib;
        switch(keyError.Tag) {
          case 1: {
            return StringLookup.LookupString(-1667725078);
          }
          case 2: {
            KeyError.NotAccessible notAccessible = (KeyError.NotAccessible) keyError;
            Exception exception = notAccessible.mgt;
            return StringLookup.LookupString(-1667725283) + exception.Message;
          }
          case 3: {
            KeyError.Unreadable unreadable = (KeyError.Unreadable) keyError;
            Exception exception = unreadable.mgu;
            return StringLookup.LookupString(-1667725252) + exception.Message;
          }
          case 4: {
            KeyError.Invalid invalid = (KeyError.Invalid) keyError;
            // The Invalid case carries a plain value in mgs, which is appended directly rather
            // than through an exception.
            return StringLookup.LookupString(-1667725224) + invalid.mgs;
          }
        }
        return StringLookup.LookupString(-1667725112);
      }
      case 3: {
        LicenseError.LicenseTokenError licenseTokenError = (LicenseError.LicenseTokenError) v;
        TokenError tokenError = licenseTokenError.mid;
        switch(tokenError.Tag) {
          case 1: {
            TokenError.ConnectionError connectionError = (TokenError.ConnectionError) tokenError;
            Exception exception = connectionError.mkm;
            return StringLookup.LookupString(-1667724906) + exception.Message;
          }
          case 2: {
            TokenError.ServerError serverError = (TokenError.ServerError) tokenError;
            Exception exception = serverError.mko;
            return StringLookup.LookupString(-1667724875) + exception.Message;
          }
          case 3: {
            TokenError.TokenObtainigError obtainingError = (TokenError.TokenObtainigError) tokenError;
            Exception exception = obtainingError.mkp.Item1;
            String detail = obtainingError.mkp.Item2;
            // This case carries a tuple. Its exception message and detail string are joined by
            // lookup -1667724802, the same joiner that DescribeTokenResult uses for its matching
            // obtaining-error case.
            return StringLookup.LookupString(-1667724844) + exception.Message + StringLookup.LookupString(-1667724802) + detail;
          }
          case 4: {
            TokenError.Malformed malformed = (TokenError.Malformed) tokenError;
            Exception exception = malformed.mkn;
            return StringLookup.LookupString(-1667725034) + exception.Message;
          }
        }
        return StringLookup.LookupString(-1667725199);
      }
      case 4: {
        LicenseError.LicenseValidationError licenseValidationError = (LicenseError.LicenseValidationError) v;
        ValidationError validationError = licenseValidationError.mie;
        switch(validationError.Tag) {
          case 1: {
            return StringLookup.LookupString(-1667725017);
          }
          case 2: {
            return StringLookup.LookupString(-1667724966);
          }
          case 3: {
            return StringLookup.LookupString(-1667724977);
          }
          case 4: {
            ValidationError.InvalidVersion invalidVersion = (ValidationError.InvalidVersion) validationError;
            Version version = invalidVersion.mlf;
            return StringLookup.LookupString(-1667724935) + version.ToString();
          }
          case 5: {
            return StringLookup.LookupString(-1667724655);
          }
          case 6: {
            ValidationError.PhysicalMemoryUnknown memoryUnknown = (ValidationError.PhysicalMemoryUnknown) validationError;
            Exception exception = memoryUnknown.mlh;
            // Uses ToString() rather than Message, so the output also includes the exception type
            // and stack trace.
            return StringLookup.LookupString(-1667724661) + exception.ToString();
          }
          case 7: {
            ValidationError.MemoryLimitExceeded memoryExceeded = (ValidationError.MemoryLimitExceeded) validationError;
            MemoryLimitExceededData memory = memoryExceeded.mlg;
            // Both values are formatted with the invariant culture, so digits and any decimal
            // point do not shift with the user's locale. The middle and closing lookups are shared
            // with case 8, which differs only in its leading prefix.
            return StringLookup.LookupString(-1667724635) + memory.mjp.ToString(CultureInfo.InvariantCulture) + StringLookup.LookupString(-1667724607) + memory.mjq.ToString(CultureInfo.InvariantCulture) + StringLookup.LookupString(-1667724566);
          }
          case 8: {
            ValidationError.ExpiredAndMemoryLimitExceeded expiredAndExceeded = (ValidationError.ExpiredAndMemoryLimitExceeded) validationError;
            MemoryLimitExceededData memory = expiredAndExceeded.mle;
            return StringLookup.LookupString(-1667724800) + memory.mjp.ToString(CultureInfo.InvariantCulture) + StringLookup.LookupString(-1667724607) + memory.mjq.ToString(CultureInfo.InvariantCulture) + StringLookup.LookupString(-1667724566);
          }
        }
        return StringLookup.LookupString(-1667725043);
      }
    }
    return StringLookup.LookupString(-1667725135);
  }

  /// <summary>
  /// Packs the licence flags into a bit field and reports its first byte. The six intended flags
  /// come first, followed by the six server flags when the option is Some. F# represents None as
  /// null, which yields an empty array and only six bits.
  /// </summary>
  internal static string DescribeServerFeatures(LicenseFeatures v) {
    BitArray bits;
    Byte[] bytes;
    bool[] intendedFlags = new Boolean[] { v.kik, v.kil, v.kim, v.kin, v.kio, v.kiq };
    FSharpOption<ServerFeatures> serverFeatures = v.kir;
    // The lambda runs only when the option is Some, so serverFeatures.Value is never read on None.
    bool[] serverFlags = serverFeatures == null ? new Boolean[] { } : ((Func<bool[]>)(() => {
      ServerFeatures features = serverFeatures.Value;
      return new Boolean[] { features.mjv, features.mju, features.mjt, features.mjr, features.mjx, features.mjy };
    }))();
    bits = new BitArray(ArrayModule.Concat<bool>(FSharpList<bool[]>.Cons(intendedFlags, FSharpList<bool[]>.Cons(serverFlags, FSharpList<bool[]>.Empty))));
    // The byte count is ceiling(bits / 8): 6 bits give 1 byte, and 12 bits give ceiling(1.5) = 2
    // bytes.
    decimal byteCount = Math.Ceiling(Convert.ToDecimal(bits.Length) / 8m);
    bytes = ArrayModule.ZeroCreate<byte>((int) byteCount);
    // BitArray.CopyTo packs bit 0 into the lowest bit of byte 0. So kik contributes 1, kil 2, kim
    // 4, kin 8, kio 16 and kiq 32, and when server features are present mjv adds 64 and mju adds
    // 128.
    bits.CopyTo(bytes, 0);
    // Only bytes[0] is formatted, with a looked-up format string, so the server flags that land in
    // bytes[1] are not part of this text.
    return StringLookup.LookupString(-1667724763) + bytes[0].ToString(StringLookup.LookupString(-1667724718));
  }

  /// <summary>
  /// Resolves the outcome through LicensingModule.mfm and describes either the empty-license
  /// details or the feature bits. Any outcome that is not EmptyLicense is cast to FeatureLicense.
  /// The result is header, separator, details, separator.
  /// </summary>
  internal static string DescribeLicenseOutcome(LicenseContext v) {
    String header = StringLookup.LookupString(-1667724709);
    String newLine = StringLookup.LookupString(-1667723669);
    LicenseOutcome outcome = LicensingModule.mfm(v);
    String details;
    if(outcome is LicenseOutcome.EmptyLicense) {
      LicenseOutcome.EmptyLicense emptyLicense = (LicenseOutcome.EmptyLicense) outcome;
      details = DescribeLicenseDetails(emptyLicense.lnk);
    }
    else {
      LicenseOutcome.FeatureLicense featureLicense = (LicenseOutcome.FeatureLicense) outcome;
      LicenseFeatures features = featureLicense.lnm;
      // Prefix id -1667724688 is the same one DescribeLicenseInfo writes before its feature bits,
      // so both sections label the flags alike.
      details = StringLookup.LookupString(-1667724688) + DescribeServerFeatures(features);
    }
    return header + newLine + details + StringLookup.LookupString(-1667723669);
  }

  /// <summary>
  /// The builder starts with a looked-up prefix. Each value is written with AppendLine, so it ends
  /// with the platform newline, and the next label follows with Append on the new line. The fields
  /// appear in this order: v.mih.mgg, v.mih.mgh, the feature byte from v.mii, then v.mik.
  /// </summary>
  internal static string DescribeLicenseInfo(LicenseInfo v) {
    StringBuilder builder = new StringBuilder(StringLookup.LookupString(-1667724704));
    return builder.AppendLine(v.mih.mgg).Append(StringLookup.LookupString(-1667724395)).AppendLine(v.mih.mgh).Append(StringLookup.LookupString(-1667724688)).AppendLine(DescribeServerFeatures(v.mii)).Append(StringLookup.LookupString(-1667724401)).AppendLine(v.mik.ToString()).ToString();
  }

  /// <summary>
  /// Resolves the client result itself, so each call re-runs ResolveLicenseForClients. Fallback and
  /// error results both describe their LicenseError, but the fallback case adds a leading lookup so
  /// the two can be told apart in the output. Anything else is cast to License and described with
  /// DescribeLicenseInfo.
  /// </summary>
  internal static string DescribeClientLicense(LicenseContext v) {
    String header = StringLookup.LookupString(-1667724383);
    String newLine = StringLookup.LookupString(-1667723669);
    LicenseResultForClients result = LicensingModule.ResolveLicenseForClients(v);
    String details;
    if(result is LicenseResultForClients.FallbackFreeLicense) {
      LicenseResultForClients.FallbackFreeLicense fallback = (LicenseResultForClients.FallbackFreeLicense) result;
      LicenseError error = fallback.miz;
      details = StringLookup.LookupString(-1667724342) + DescribeLicenseError(error);
    }
    else if(result is LicenseResultForClients.Error) {
      LicenseResultForClients.Error errorResult = (LicenseResultForClients.Error) result;
      LicenseError error = errorResult.miy;
      details = DescribeLicenseError(error);
    }
    else {
      LicenseResultForClients.License license = (LicenseResultForClients.License) result;
      details = DescribeLicenseInfo(license.mja);
    }
    return header + newLine + details + StringLookup.LookupString(-1667723669);
  }

  /// <summary>
  /// Writes lines in two independent passes: the first depends only on the environment kind, the
  /// second only on the context kind, and both append to one builder. Neither pass checks that the
  /// two kinds correspond, so any pairing produces output.
  /// </summary>
  internal static string DescribeEnvironment(EnvironmentInfo v, LicenseContext2 x) {
    StringBuilder builder = new StringBuilder();
    StringBuilder environmentLines;
    // Desktop is reached as the else branch, so any environment that is neither Server nor
    // CommandLine is cast to Desktop.
    if(v is EnvironmentInfo.Server) {
      EnvironmentInfo.Server server = (EnvironmentInfo.Server) v;
      ServerEnvironmentInfo info = server.Item;
      // AppendLine returns the same StringBuilder, so environmentLines is simply builder after the
      // environment block has been written.
      environmentLines = builder.AppendLine(StringLookup.LookupString(-1667726183)).AppendLine(StringLookup.LookupString(-1667724541) + info.DomainName).AppendLine(StringLookup.LookupString(-1667724421) + info.MachineName).AppendLine(StringLookup.LookupString(-1667724436) + info.ServerGUID);
    }
    else if(v is EnvironmentInfo.CommandLine) {
      EnvironmentInfo.CommandLine commandLine = (EnvironmentInfo.CommandLine) v;
      CommandLineEnvironmentInfo info = commandLine.Item;
      environmentLines = builder.AppendLine(StringLookup.LookupString(-1667724456)).AppendLine(StringLookup.LookupString(-1667724421) + info.MachineName).AppendLine(StringLookup.LookupString(-1667724436) + info.WorkerGUID).AppendLine(StringLookup.LookupString(-1667724504) + info.AppVersion.ToString());
    }
    else {
      EnvironmentInfo.Desktop desktop = (EnvironmentInfo.Desktop) v;
      DesktopEnvironmentInfo info = desktop.Item;
      environmentLines = builder.AppendLine(StringLookup.LookupString(-1667724316)).AppendLine(StringLookup.LookupString(-1667724541) + info.DomainName).AppendLine(StringLookup.LookupString(-1667724489) + info.AccountName).AppendLine(StringLookup.LookupString(-1667724504) + info.AppVersion.ToString());
    }
    // Label ids are reused across the branches: -1667726324 and -1667726294 precede the machine
    // fields here and the last two identity fields in the AmountRule branch.
    if(x is LicenseContext2.CommandLineTarget) {
      LicenseContext2.CommandLineTarget target = (LicenseContext2.CommandLineTarget) x;
      Version version = target.ebj.Item2;
      MachineIdentity machine = target.ebj.Item1;
      return environmentLines.AppendLine(StringLookup.LookupString(-1667726324) + machine.iaa).AppendLine(StringLookup.LookupString(-1667726294) + machine.iab).AppendLine(StringLookup.LookupString(-1667726313) + version.ToString()).ToString();
    }
    else if(x is LicenseContext2.AmountRule) {
      LicenseContext2.AmountRule rule = (LicenseContext2.AmountRule) x;
      CommandLineIdentity identity = rule.ebf.Item1;
      return environmentLines.AppendLine(StringLookup.LookupString(-1667726153) + identity.flj).AppendLine(StringLookup.LookupString(-1667726324) + identity.flk).AppendLine(StringLookup.LookupString(-1667726294) + identity.fll).ToString();
    }
    else {
      LicenseContext2.ActivationContext activation = (LicenseContext2.ActivationContext) x;
      Version version = activation.ebl.Item2;
      AccountId account = activation.ebl.Item1;
      return environmentLines.AppendLine(StringLookup.LookupString(-1667726153) + account.jkb).AppendLine(StringLookup.LookupString(-1667726165) + account.jkc).AppendLine(StringLookup.LookupString(-1667726138) + account.jjz).AppendLine(StringLookup.LookupString(-1667726085) + account.jka).AppendLine(StringLookup.LookupString(-1667726313) + version.ToString()).ToString();
    }
  }

  /// <summary>
  /// Produces a one-line summary of a restriction by its runtime type. Types are tested in a fixed
  /// order, so a type that passes several tests is described by the first. Unlisted types print
  /// their full CLR type name between two lookups; the closing lookup here differs from the one
  /// DescribeValidationRule uses.
  /// </summary>
  internal static string DescribeValidationItem(Signing.LicenseRestriction v) {
    if(v is Signing.ExpiredItem) {
      Signing.ExpiredItem expired = (Signing.ExpiredItem) v;
      // pmu() is rendered with its own default ToString, not the shared date format string that
      // the other branches use.
      return StringLookup.LookupString(-1667726248) + expired.jar.izu + StringLookup.LookupString(-1667726213) + expired.jar.izv + StringLookup.LookupString(-1667725934) + expired.pmu().ToString();
    }
    else if(v is Signing.DatedItem) {
      Signing.DatedItem dated = (Signing.DatedItem) v;
      return StringLookup.LookupString(-1667725952) + dated.ize.izu + StringLookup.LookupString(-1667726213) + dated.ize.izv + StringLookup.LookupString(-1667725909) + dated.izd.ToString(StringLookup.LookupString(-1667723299));
    }
    else if(v is Signing.DatedRecord) {
      Signing.DatedRecord record = (Signing.DatedRecord) v;
      // DatedRecord, DatedRecordAlt and BasicServerLicense are read through the same fields
      // (izk.jal, izk.jam, izj) and differ only in their leading lookup.
      return StringLookup.LookupString(-1667725887) + record.izk.jal + StringLookup.LookupString(-1667726051) + record.izk.jam + StringLookup.LookupString(-1667725909) + record.izj.ToString(StringLookup.LookupString(-1667723299));
    }
    else if(v is Signing.DatedRecordAlt) {
      Signing.DatedRecordAlt record = (Signing.DatedRecordAlt) v;
      return StringLookup.LookupString(-1667726031) + record.izk.jal + StringLookup.LookupString(-1667726051) + record.izk.jam + StringLookup.LookupString(-1667725909) + record.izj.ToString(StringLookup.LookupString(-1667723299));
    }
    else if(v is Signing.BasicServerLicense) {
      Signing.BasicServerLicense license = (Signing.BasicServerLicense) v;
      return StringLookup.LookupString(-1667726004) + license.izk.jal + StringLookup.LookupString(-1667726051) + license.izk.jam + StringLookup.LookupString(-1667725909) + license.izj.ToString(StringLookup.LookupString(-1667723299));
    }
    else {
      return StringLookup.LookupString(-1667725689) + v.GetType().FullName + StringLookup.LookupString(-1667725657);
    }
  }

  /// <summary>
  /// Reports whether a restriction accepts the context, as one of two lookups. matches becomes true
  /// only for three pairings, and only when the validator returns null: DesktopRule with
  /// ActivationContext, CommandLineLicense with CommandLineTarget, and ExpiringEntry with
  /// AmountRule. Every other pairing reports the non-match text, including a restriction of a
  /// tested kind paired with a different context.
  /// </summary>
  internal static string DescribeValidationMatch(LicenseContext2 v, Signing.LicenseRestriction ad) {
    bool matches = false;
    if(ad is Signing.DesktopRule) {
      if(v is LicenseContext2.ActivationContext) {
        LicenseContext2.ActivationContext activation = (LicenseContext2.ActivationContext) v;
        Signing.DesktopRule rule = (Signing.DesktopRule) ad;
        Tuple<AccountId, Version> target = activation.ebl;
        matches = rule.Validate(target) == null;
      }
    }
    else if(ad is Signing.CommandLineLicense) {
      if(v is LicenseContext2.CommandLineTarget) {
        LicenseContext2.CommandLineTarget commandLineTarget = (LicenseContext2.CommandLineTarget) v;
        Signing.CommandLineLicense license = (Signing.CommandLineLicense) ad;
        Tuple<MachineIdentity, Version> target = commandLineTarget.ebj;
        matches = license.pmy(target) == null;
      }
    }
    else if(ad is Signing.ExpiringEntry && v is LicenseContext2.AmountRule) {
      LicenseContext2.AmountRule amountRule = (LicenseContext2.AmountRule) v;
      Tuple<CommandLineIdentity, FSharpResult<decimal, Exception>> target = amountRule.ebf;
      Signing.ExpiringEntry entry = (Signing.ExpiringEntry) ad;
      matches = entry.Validate(target) == null;
    }
    return matches ? StringLookup.LookupString(-1667725607) : StringLookup.LookupString(-1667725624);
  }

  /// <summary>
  /// Compares by value using F# core generic equality, so two distinct string instances with the
  /// same characters count as equal. The output is v, a lookup, the verdict, ad and a closing
  /// lookup; only the verdict changes with the comparison result.
  /// </summary>
  internal static string DescribeComparison<T>(T v, T ad) {
    string verdict = LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<T>(v, ad) ? StringLookup.LookupString(-1667725575) : StringLookup.LookupString(-1667725587);
    return string.Concat(new String[] { v.ToString(), StringLookup.LookupString(-1667725819), verdict, ad.ToString(), StringLookup.LookupString(-1667725768) });
  }

  /// <summary>
  /// Only an ActivationContext yields details. Command-line and amount contexts get placeholder
  /// lookup -1667725343, which the other detail builders also use for contexts that do not fit.
  /// </summary>
  internal static string DescribeExpiredItem(LicenseContext2 v, Signing.ExpiredItem ad) {
    string match = DescribeValidationMatch(v, (Signing.LicenseRestriction) ad);
    string newLine = StringLookup.LookupString(-1667723669);
    string details;
    if(v is LicenseContext2.CommandLineTarget || v is LicenseContext2.AmountRule) {
      details = StringLookup.LookupString(-1667725343);
    }
    else {
      LicenseContext2.ActivationContext activation = (LicenseContext2.ActivationContext) v;
      Version version = activation.ebl.Item2;
      AccountId account = activation.ebl.Item1;
      // The rows compare ad.jar.izv with account.jjz and with account.jka, report whether izv is
      // empty, and show ad.jas(version) beside pmu() and the running version. String.Equals
      // against String.Empty is false for null, so a null izv prints False in the emptiness row.
      details = string.Concat(new String[] { StringLookup.LookupString(-1667725777), DescribeComparison<String>(ad.jar.izv, account.jjz), StringLookup.LookupString(-1667725752), StringLookup.LookupString(-1667723669), StringLookup.LookupString(-1667725711), DescribeComparison<String>(ad.jar.izv, account.jka), StringLookup.LookupString(-1667725752), StringLookup.LookupString(-1667723669), StringLookup.LookupString(-1667725419), String.Equals(ad.jar.izv, String.Empty).ToString(), StringLookup.LookupString(-1667725752), StringLookup.LookupString(-1667723669), StringLookup.LookupString(-1667725382), ad.jas(version).ToString(), StringLookup.LookupString(-1667725353), ad.pmu().ToString(), StringLookup.LookupString(-1667725362), version.ToString(), StringLookup.LookupString(-1667725752), StringLookup.LookupString(-1667723669) });
    }
    return match + newLine + details;
  }

  /// <summary>
  /// Has the same shape as DescribeExpiredItem, but izu is compared with jkb and jkc, izv with jjz
  /// and jka, both are checked for emptiness, and izd is tested against today.
  /// </summary>
  internal static string DescribeDatedItem(LicenseContext2 v, Signing.DatedItem ad) {
    string match = DescribeValidationMatch(v, (Signing.LicenseRestriction) ad);
    string newLine = StringLookup.LookupString(-1667723669);
    string details;
    if(v is LicenseContext2.CommandLineTarget || v is LicenseContext2.AmountRule) {
      details = StringLookup.LookupString(-1667725343);
    }
    else {
      LicenseContext2.ActivationContext activation = (LicenseContext2.ActivationContext) v;
      AccountId account = activation.ebl.Item1;
      // The date flag is true only when izd is strictly earlier than today's local midnight. For
      // example, izd one day earlier prints True, while izd at today's midnight or later the same
      // day prints False.
      details = string.Concat(new String[] { StringLookup.LookupString(-1667725566), DescribeComparison<String>(ad.ize.izu, account.jkb), StringLookup.LookupString(-1667725752), StringLookup.LookupString(-1667723669), StringLookup.LookupString(-1667725506), DescribeComparison<String>(ad.ize.izu, account.jkc), StringLookup.LookupString(-1667725752), StringLookup.LookupString(-1667723669), StringLookup.LookupString(-1667725777), DescribeComparison<String>(ad.ize.izv, account.jjz), StringLookup.LookupString(-1667725752), StringLookup.LookupString(-1667723669), StringLookup.LookupString(-1667725711), DescribeComparison<String>(ad.ize.izv, account.jka), StringLookup.LookupString(-1667725752), StringLookup.LookupString(-1667723669), StringLookup.LookupString(-1667725475), String.Equals(ad.ize.izu, String.Empty).ToString(), StringLookup.LookupString(-1667725752), StringLookup.LookupString(-1667723669), StringLookup.LookupString(-1667725419), String.Equals(ad.ize.izv, String.Empty).ToString(), StringLookup.LookupString(-1667725752), StringLookup.LookupString(-1667723669), StringLookup.LookupString(-1667725443), (DateTime.Compare(ad.izd, DateTime.Now.Date) < 0).ToString(), StringLookup.LookupString(-1667727210), ad.izd.ToString(StringLookup.LookupString(-1667723299)), StringLookup.LookupString(-1667725752), StringLookup.LookupString(-1667723669) });
    }
    return match + newLine + details;
  }

  /// <summary>
  /// Only CommandLineTarget yields details. The machine fields iaa and iab are compared with
  /// ad.jav.iyx and ad.jav.iyy, and an immediately invoked lambda then adds the part that depends
  /// on ad.jau.
  /// </summary>
  internal static string DescribeVersionItem(LicenseContext2 v, Signing.CommandLineLicense ad) {
    string match = DescribeValidationMatch(v, (Signing.LicenseRestriction) ad);
    string newLine = StringLookup.LookupString(-1667723669);
    string details;
    if(v is LicenseContext2.ActivationContext || v is LicenseContext2.AmountRule) {
      details = StringLookup.LookupString(-1667725343);
    }
    else {
      LicenseContext2.CommandLineTarget target = (LicenseContext2.CommandLineTarget) v;
      Version appVersion = target.ebj.Item2;
      MachineIdentity machine = target.ebj.Item1;
      details = string.Concat(new String[] { StringLookup.LookupString(-1667727222), DescribeComparison<String>(ad.jav.iyx, machine.iaa), StringLookup.LookupString(-1667725752), StringLookup.LookupString(-1667723669), StringLookup.LookupString(-1667727192), DescribeComparison<String>(ad.jav.iyy, machine.iab), StringLookup.LookupString(-1667725752), StringLookup.LookupString(-1667723669), ((Func<string>) (() => {
        CommandLineWorkerRestriction restriction = ad.jau;
        // For MaxVersion the row shows ad.jaw(appVersion) beside the limit and the running
        // version. Any other restriction is cast to ExpirtationDate and shows ad.pmx() beside the
        // formatted date.
        if(restriction is CommandLineWorkerRestriction.MaxVersion) {
          CommandLineWorkerRestriction.MaxVersion maxVersion = (CommandLineWorkerRestriction.MaxVersion) restriction;
          Version limit = maxVersion.mge;
          return string.Concat(new String[] { StringLookup.LookupString(-1667727125), StringLookup.LookupString(-1667723669), StringLookup.LookupString(-1667725382), ad.jaw(appVersion).ToString(), StringLookup.LookupString(-1667725353), limit.ToString(), StringLookup.LookupString(-1667725362), appVersion.ToString(), StringLookup.LookupString(-1667725752), StringLookup.LookupString(-1667723669) });
        }
        else {
          CommandLineWorkerRestriction.ExpirtationDate expiration = (CommandLineWorkerRestriction.ExpirtationDate) restriction;
          return string.Concat(new String[] { StringLookup.LookupString(-1667727162), StringLookup.LookupString(-1667723669), StringLookup.LookupString(-1667725443), ad.pmx().ToString(), StringLookup.LookupString(-1667727210), expiration.mgd.ToString(StringLookup.LookupString(-1667723299)), StringLookup.LookupString(-1667725752), StringLookup.LookupString(-1667723669) });
        }
      }))() });
    }
    return match + newLine + details;
  }

  /// <summary>
  /// Only AmountRule yields details. ad.izk.jal is compared with both identity.flj and identity.flk
  /// and jam with fll; both are checked for emptiness, and izj is tested against today as in
  /// DescribeDatedItem.
  /// </summary>
  internal static string DescribeResultItem(LicenseContext2 v, Signing.ExpiringEntry ad) {
    string match = DescribeValidationMatch(v, (Signing.LicenseRestriction) ad);
    string newLine = StringLookup.LookupString(-1667723669);
    string details;
    if(v is LicenseContext2.CommandLineTarget || v is LicenseContext2.ActivationContext) {
      details = StringLookup.LookupString(-1667725343);
    }
    else {
      LicenseContext2.AmountRule rule = (LicenseContext2.AmountRule) v;
      CommandLineIdentity identity = rule.ebf.Item1;
      details = string.Concat(new String[] { StringLookup.LookupString(-1667725566), DescribeComparison<String>(ad.izk.jal, identity.flj), StringLookup.LookupString(-1667725752), StringLookup.LookupString(-1667723669), StringLookup.LookupString(-1667727222), DescribeComparison<String>(ad.izk.jal, identity.flk), StringLookup.LookupString(-1667725752), StringLookup.LookupString(-1667723669), StringLookup.LookupString(-1667727192), DescribeComparison<String>(ad.izk.jam, identity.fll), StringLookup.LookupString(-1667725752), StringLookup.LookupString(-1667723669), StringLookup.LookupString(-1667727356), String.Equals(ad.izk.jal, String.Empty).ToString(), StringLookup.LookupString(-1667725752), StringLookup.LookupString(-1667723669), StringLookup.LookupString(-1667727314), String.Equals(ad.izk.jam, String.Empty).ToString(), StringLookup.LookupString(-1667725752), StringLookup.LookupString(-1667723669), StringLookup.LookupString(-1667725443), (DateTime.Compare(ad.izj, DateTime.Now.Date) < 0).ToString(), StringLookup.LookupString(-1667727210), ad.izj.ToString(StringLookup.LookupString(-1667723299)), StringLookup.LookupString(-1667725752), StringLookup.LookupString(-1667723669) });
    }
    return match + newLine + details;
  }

  /// <summary>
  /// Routes each restriction to its detail builder; the three record types are cast to
  /// ExpiringEntry and all go through DescribeResultItem. The first matching type test wins, so
  /// reordering these tests can change which builder a restriction reaches.
  /// </summary>
  internal static string DescribeValidationRule(Signing.LicenseRestriction v, LicenseContext2 ad) {
    if(v is Signing.ExpiredItem) {
      return DescribeExpiredItem(ad, (Signing.ExpiredItem) v);
    }
    else if(v is Signing.DatedItem) {
      return DescribeDatedItem(ad, (Signing.DatedItem) v);
    }
    else if(v is Signing.CommandLineLicense) {
      return DescribeVersionItem(ad, (Signing.CommandLineLicense) v);
    }
    else if(v is Signing.DatedRecord) {
      Signing.DatedRecord record = (Signing.DatedRecord) v;
      return DescribeResultItem(ad, (Signing.ExpiringEntry) record);
    }
    else if(v is Signing.DatedRecordAlt) {
      Signing.DatedRecordAlt record = (Signing.DatedRecordAlt) v;
      return DescribeResultItem(ad, (Signing.ExpiringEntry) record);
    }
    else if(v is Signing.BasicServerLicense) {
      Signing.BasicServerLicense license = (Signing.BasicServerLicense) v;
      return DescribeResultItem(ad, (Signing.ExpiringEntry) license);
    }
    else {
      return StringLookup.LookupString(-1667725689) + v.GetType().FullName + StringLookup.LookupString(-1667727288);
    }
  }

  /// <summary>
  /// Writes the customer block and IsActive, then a single line for the resolved restriction, then
  /// every stored restriction with both its summary and its detailed check. header and builder are
  /// the same StringBuilder, so lines appended through header land in the same output, in order.
  /// </summary>
  internal static string DescribeLicenseReport(LicenseStorage.StoredLicense v, LicenseContext2 ad) {
    StringBuilder builder = new StringBuilder();
    StringBuilder header = builder.AppendLine(StringLookup.LookupString(-1667726957) + v.Customer.mgf).AppendLine(StringLookup.LookupString(-1667726974) + v.Customer.mgg).AppendLine(StringLookup.LookupString(-1667726961) + v.Customer.mgh).AppendLine(StringLookup.LookupString(-1667724401) + v.IsActive.ToString()).AppendLine();
    // The resolver is called first with true and then with false, and both calls run before any
    // check. The true result wins; the false result is used only when the first is None, and a
    // third lookup is written when both are None.
    FSharpOption<Signing.LicenseRestriction> primary = LicenseResolver.ResolveLicenseRestriction(true, ad, v.Payload);
    FSharpOption<Signing.LicenseRestriction> secondary = LicenseResolver.ResolveLicenseRestriction(false, ad, v.Payload);
    if(primary != null) {
      Signing.LicenseRestriction restriction = primary.Value;
      header.AppendLine(StringLookup.LookupString(-1667726919) + DescribeValidationItem(restriction));
    }
    else if(secondary != null) {
      Signing.LicenseRestriction restriction = secondary.Value;
      header.AppendLine(StringLookup.LookupString(-1667726889) + DescribeValidationItem(restriction));
    }
    else {
      header.AppendLine(StringLookup.LookupString(-1667726861));
    }
    builder.AppendLine();
    // pmt() must return an array. A null array raises ArgumentNullException with a looked-up
    // parameter name, after the header has been built and before anything is returned.
    Signing.LicenseRestriction[] restrictions = v.Payload.pmt();
    if(restrictions == null) {
      throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
    }
    int index = 0;
    for(; index < restrictions.Length; index = index + 1) {
      Signing.LicenseRestriction restriction = restrictions[index];
      // The summary is written with AppendLine but the detail with Append, so any break between
      // one restriction's detail and the next summary comes from whatever the detail text ends
      // with.
      builder.AppendLine(DescribeValidationItem(restriction)).Append(DescribeValidationRule(restriction, ad));
    }
    return builder.ToString();
  }

  /// <summary>
  /// Loads a stored license from the path through SignatureProjections.pkj. It reports either the
  /// load error's message or the full report, and prints the path right after the header lookup.
  /// </summary>
  internal static string DescribeLicenseFile(string v, LicenseContext2 ad) {
    string header = StringLookup.LookupString(-1667727082);
    string path = v;
    string newLine = StringLookup.LookupString(-1667723669);
    string details;
    FSharpResult<LicenseStorage.StoredLicense, Exception> result = SignatureProjections.pkj(v);
    // FSharpResult uses Tag 1 for Error and 0 for Ok, so only a failed load takes this branch.
    if(result.Tag == 1) {
      Exception error = result.ErrorValue;
      details = StringLookup.LookupString(-1667727089) + error.Message;
    }
    else {
      details = DescribeLicenseReport(result.ResultValue, ad);
    }
    return header + path + newLine + details;
  }

  /// <summary>
  /// The tuple pairs a path with its result. A missing file prints only the path after a lookup, an
  /// inaccessible one also adds the exception message, and any other file error wraps the path
  /// between two lookups. Key data goes straight to DescribeLicenseReport.
  /// </summary>
  internal static string DescribeKeyFileResult((string, KeyFileResult) v, LicenseContext2 ad) {
    KeyFileResult result = v.Item2;
    string path = v.Item1;
    if(result is KeyFileResult.FileError) {
      KeyFileResult.FileError fileError = (KeyFileResult.FileError) result;
      KeyFileError error = fileError.Item;
      if(error.IsMissing) {
        return string.Concat(StringLookup.LookupString(-1667726997), path);
      }
      else if(error is KeyFileError.NotAccessible) {
        KeyFileError.NotAccessible notAccessible = (KeyFileError.NotAccessible) error;
        Exception exception = notAccessible.Item;
        return string.Concat(StringLookup.LookupString(-1667726716), path, StringLookup.LookupString(-1667726661), exception.Message);
      }
      else {
        return string.Concat(StringLookup.LookupString(-1667727012), path, StringLookup.LookupString(-1667727028));
      }
    }
    else {
      KeyFileResult.KeyData keyData = (KeyFileResult.KeyData) result;
      return DescribeLicenseReport(keyData.Item, ad);
    }
  }

  /// <summary>
  /// A TokenData result prints the token string itself after a lookup. Errors switch on Tag:
  /// connection, server and obtaining errors each get their own prefix, and any other tag falls to
  /// the final lookup.
  /// </summary>
  internal static string DescribeTokenResult(TokenResult v, LicenseContext2 ad) {
    Exception exception;
    if(!(v is TokenResult.TokenError)) {
      TokenResult.TokenData tokenData = (TokenResult.TokenData) v;
      String token = tokenData.Item;
      return StringLookup.LookupString(-1667726642) + token;
    }
    TokenRetrievalError error = ((TokenResult.TokenError) v).Item;
    switch(error.Tag) {
      case 1: {
        TokenRetrievalError.ConnectionError connectionError = (TokenRetrievalError.ConnectionError) error;
        exception = connectionError.Item;
        return StringLookup.LookupString(-1667726815) + exception.Message;
      }
      case 2: {
        TokenRetrievalError.ServerError serverError = (TokenRetrievalError.ServerError) error;
        exception = serverError.Item;
        return StringLookup.LookupString(-1667726726) + exception.Message;
      }
      case 3: {
        TokenRetrievalError.TokenObtainigError obtainingError = (TokenRetrievalError.TokenObtainigError) error;
        exception = obtainingError.Item1;
        String detail = obtainingError.Item2;
        return StringLookup.LookupString(-1667726459) + exception.Message + StringLookup.LookupString(-1667724802) + detail;
      }
    }
    return StringLookup.LookupString(-1667726616);
  }

  /// <summary>
  /// Splits three ways: Token, no license, and KeyFile, which is reached as the fallback cast.
  /// </summary>
  internal static string DescribeLicenseSource(LicenseSource v, LicenseContext2 ad) {
    if(v is LicenseSource.Token) {
      LicenseSource.Token token = (LicenseSource.Token) v;
      TokenResult tokenResult = token.Item;
      return DescribeTokenResult(tokenResult, ad);
    }
    else if(v.IsNoLicense) {
      return StringLookup.LookupString(-1667726391);
    }
    else {
      LicenseSource.KeyFile keyFile = (LicenseSource.KeyFile) v;
      return DescribeKeyFileResult(keyFile.Item, ad);
    }
  }

  /// <summary>
  /// Reads the source and the environment from the value tuple and derives the context once with
  /// LicenseContext2.ebc. That one context is passed to both the environment and source sections,
  /// so they describe the same context.
  /// </summary>
  internal static string DescribeFullLicense(LicenseContext v) {
    EnvironmentInfo environment;
    LicenseSource source;
    ValueTuple<LicenseSource, EnvironmentInfo> sourceAndEnvironment = v.Item;
    source = sourceAndEnvironment.Item1;
    ValueTuple<LicenseSource, EnvironmentInfo> contextItem = v.Item;
    environment = contextItem.Item2;
    LicenseContext2 context = LicenseContext2.ebc(environment);
    String outcome = DescribeLicenseOutcome(v);
    String newLine1 = StringLookup.LookupString(-1667723669);
    String clientLicense = DescribeClientLicense(v);
    String newLine2 = StringLookup.LookupString(-1667723669);
    String environmentText = DescribeEnvironment(environment, context);
    String newLine3 = StringLookup.LookupString(-1667723669);
    String dateLabel = StringLookup.LookupString(-1667726576);
    // The date line uses today's local date in the shared date format, so two reports produced on
    // either side of midnight differ here.
    DateTime today;
    DateTime now = DateTime.Now;
    today = now.Date;
    String dateText = today.ToString(StringLookup.LookupString(-1667723299));
    String newLine4 = StringLookup.LookupString(-1667723669);
    String sourceText = DescribeLicenseSource(source, context);
    // Sections are joined with the separator between each pair: outcome, client license,
    // environment, date label with date, then license source. The source text comes last and gets
    // no trailing separator.
    return outcome + newLine1 + clientLicense + newLine2 + environmentText + newLine3 + dateLabel + dateText + newLine4 + sourceText;
  }

}
