/*
 * Resolves a license key against the machine's environment, producing either a license result or a
 * validation error, and lists the packs a server environment gets from the key. Resolve converts
 * the public environment info to its internal form and asks LicenseRulesChooser for a rule, first
 * with the flag true. If a rule comes back, its features and details are built into a result; if
 * not, it asks again with false and reports that rule's validation error. GetLicenseFeatures and
 * GetLicenseDetails dispatch over the same six rule kinds in the same order. The pack methods
 * filter the key's rule arrays through closure classes that capture server account hashes.
 */
#pragma warning disable 1591

namespace Morph.Engine.Licensing.LicenseKey
{
  using System;
  using System.Text;
  using Microsoft.FSharp.Core;
  using Helper = Morph.FSContracts.Helper;
  using KeyFileResult = Morph.FSContracts.LicensingTypes.KeyFileResult;
  using ServerEnvironmentInfo = Morph.FSContracts.LicensingTypes.ServerEnvironmentInfo;
  using EnvironmentInfo = Morph.FSContracts.LicensingTypes.EnvironmentInfo;
  using MurMurHash3 = Morph.DataServices.MurMurHash3;
  using Types = Morph.Engine.Licensing.Types;


  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  internal static class KeyResolver
  {
    /// <summary>
    /// Only Item2 is read; the string in Item1 is ignored. The key data's string is hashed from its
    /// UTF-16 little-endian bytes, so "ab" becomes 4 bytes. Every file error hashes the same empty
    /// input and so yields one shared hash.
    /// </summary>
    internal static string ComputeKeyHash(ValueTuple<string, KeyFileResult> tupledArg)
    {
      MurMurHash3 hasher = new MurMurHash3();
      if (tupledArg.Item2.IsFileError)
      {
        return hasher.ComputeHash(new UnicodeEncoding().GetBytes(string.Empty));
      }
      // Any result that is not a file error is taken to be KeyData; a third case of KeyFileResult
      // would make this cast throw InvalidCastException.
      KeyFileResult.KeyData item = (KeyFileResult.KeyData)tupledArg.Item2;
      string machineId = item.Item;
      return hasher.ComputeHash(new UnicodeEncoding().GetBytes(machineId));
    }

    /// <summary>
    /// Builds the pair that the Server environment case carries (see GetRuleValidationError). The
    /// memory value is passed through as a Result, so an error reading memory is kept for the rule
    /// to judge rather than thrown here.
    /// </summary>
    internal static Tuple<Types.ServerAccountHashes, FSharpResult<decimal, Exception>> ToServerEnvironmentTuple(ServerEnvironmentInfo environmentInfo)
    {
      return Tuple.Create(Types.ServerAccountHashes.dos(environmentInfo), environmentInfo.PhysicalMemoryInGb);
    }

    /// <summary>
    /// Unknown rule kinds throw rather than fall back to a default. Professional, Plus and
    /// CommandLineWorker all get the same all-true feature set with a null last field, while the
    /// three server kinds use their own presets. A new rule kind must be added here and in
    /// GetLicenseDetails alike, or resolving it will throw.
    /// </summary>
    internal static Types.LicenseFeatures GetLicenseFeatures(LicenseRules.LicenseRule rule)
    {
      if (!(rule is LicenseRules.ServerEnterpriseRule))
      {
        if (!(rule is LicenseRules.ServerForTeamsRule))
        {
          if (!(rule is LicenseRules.ServerBasicRule))
          {
            if (!(rule is LicenseRules.CommandLineWorkerRule))
            {
              if (!(rule is LicenseRules.ProfessionalRule))
              {
                if (!(rule is LicenseRules.PlusRule))
                {
                  throw new Exception(fp.cja(-1604477374));
                }
                else
                {
                  return new Types.LicenseFeatures(true, true, true, true, true, true, true, null);
                }
              }
              else
              {
                return new Types.LicenseFeatures(true, true, true, true, true, true, true, null);
              }
            }
            else
            {
              return new Types.LicenseFeatures(true, true, true, true, true, true, true, null);
            }
          }
          else
          {
            return Types.LicenseFeatures.ForServerBasic;
          }
        }
        else
        {
          return Types.LicenseFeatures.ForServerForTeams;
        }
      }
      else
      {
        return Types.LicenseFeatures.ForServerEnterprise;
      }
    }

    /// <summary>
    /// Each case copies that kind's own data into the details. Four kinds carry their
    /// expirationDate, CommandLineWorker carries its restriction, and Plus carries the result of
    /// geo().
    /// </summary>
    internal static Types.LicenseDetails GetLicenseDetails(LicenseRules.LicenseRule rule)
    {
      if (!(rule is LicenseRules.ServerEnterpriseRule))
      {
        if (!(rule is LicenseRules.ServerForTeamsRule))
        {
          if (!(rule is LicenseRules.ServerBasicRule))
          {
            if (!(rule is LicenseRules.CommandLineWorkerRule))
            {
              if (!(rule is LicenseRules.ProfessionalRule))
              {
                if (!(rule is LicenseRules.PlusRule))
                {
                  throw new Exception(fp.cja(-1604477374));
                }
                else
                {
                  return Types.LicenseDetails.NewPlus(((LicenseRules.PlusRule)rule).geo());
                }
              }
              else
              {
                return Types.LicenseDetails.NewProfessional(((LicenseRules.ProfessionalRule)rule).expirationDate);
              }
            }
            else
            {
              return Types.LicenseDetails.NewCommandLine(((LicenseRules.CommandLineWorkerRule)rule).restriction);
            }
          }
          else
          {
            return Types.LicenseDetails.NewServerBasic(((LicenseRules.ServerBasicRule)rule).expirationDate);
          }
        }
        else
        {
          return Types.LicenseDetails.NewServerForTeams(((LicenseRules.ServerForTeamsRule)rule).expirationDate);
        }
      }
      else
      {
        return Types.LicenseDetails.NewServerEnterprise(((LicenseRules.ServerEnterpriseRule)rule).expirationDate);
      }
    }

    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] {
      1,
      1,
      1})]
    internal static Types.LicenseResultInternal CreateLicenseResult(LicenseRules.LicenseRule rule, LicenseKey.LicenseKeyData
    key, Types.EnvironmentInfoInternal machineEnvInfo)
    {
      Types.LicenseFeatures licenseFeatures = KeyResolver.GetLicenseFeatures(rule);
      // machineEnvInfo is not used. The public features expose only the dmn and dmo fields of the
      // full feature set, and the full set is passed alongside the info.
      return Types.LicenseResultInternal.dof(new Types.LicenseInfo(key.customerInfo, KeyResolver.GetLicenseDetails(rule), new Types.LicensePublicFeatures(licenseFeatures.dmn, licenseFeatures.dmo), key.isDemoLicense), licenseFeatures);
    }

    /// <summary>
    /// The environment case decides which rule type is required: CommandLine needs a
    /// CommandLineWorkerRule, Desktop needs a DesktopRule, and any other case needs a
    /// ServerLicenseRule. A mismatch goes to systemfail. The method must return an error, so a rule
    /// that reports none (None) also goes to systemfail.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] {
      1,
      1})]
    internal static LicenseRules.RuleValidationError GetRuleValidationError(LicenseRules.LicenseRule rule, Types.EnvironmentInfoInternal machineEnvInfo)
    {
      FSharpOption<LicenseRules.RuleValidationError> optionError;
      Types.EnvironmentInfoInternal envInfo = machineEnvInfo;
      if (!(envInfo is Types.EnvironmentInfoInternal.CommandLine))
      {
        if (!(envInfo is Types.EnvironmentInfoInternal.Desktop))
        {
          // Any case other than CommandLine or Desktop is cast to Server; a further case would
          // throw here.
          Types.EnvironmentInfoInternal.Server server = (Types.EnvironmentInfoInternal.Server)machineEnvInfo;
          if (rule is LicenseRules.ServerLicenseRule serverLicenseRule)
          {
            Tuple<Types.ServerAccountHashes, FSharpResult<decimal, Exception>> tuple = server.item;
            // Validation goes through the ServerRule view of the rule, with the hashes and memory
            // pair from ToServerEnvironmentTuple.
            optionError = ((LicenseRules.ServerRule)serverLicenseRule).Validate(tuple);
          }
          else
          {
            optionError = Helper.systemfail<FSharpOption<LicenseRules.RuleValidationError>>(fp.cja(-1604477351));
          }
        }
        else
        {
          Types.EnvironmentInfoInternal.Desktop desktop = (Types.EnvironmentInfoInternal.Desktop)machineEnvInfo;
          LicenseRules.DesktopRule desktopRule = rule as LicenseRules.DesktopRule;
          if (desktopRule == null)
          {
            optionError = Helper.systemfail<FSharpOption<LicenseRules.RuleValidationError>>(fp.cja(-1604477351));
          }
          else
          {
            Tuple<Types.DesktopAccountHashes, Version> tuple = desktop.item;
            optionError = desktopRule.Validate(tuple);
          }
        }
      }
      else
      {
        Types.EnvironmentInfoInternal.CommandLine commandLine = (Types.EnvironmentInfoInternal.CommandLine)machineEnvInfo;
        LicenseRules.CommandLineWorkerRule commandLineWorkerRule = rule as LicenseRules.CommandLineWorkerRule;
        if (commandLineWorkerRule == null)
        {
          optionError = Helper.systemfail<FSharpOption<LicenseRules.RuleValidationError>>(fp.cja(-1604477351));
        }
        else
        {
          Tuple<Types.CommandLineAccountHashes, Version> tuple = commandLine.item;
          // Command-line rules are checked through gem, not a Validate method.
          optionError = commandLineWorkerRule.gem(tuple);
        }
      }
      FSharpOption<LicenseRules.RuleValidationError> fsOption = optionError;
      // F# represents None as null, so this test means the chosen rule produced no error.
      if (fsOption == null)
      {
        return Helper.systemfail<LicenseRules.RuleValidationError>(fp.cja(-1604477410));
      }
      else
      {
        return fsOption.Value;
      }
    }

    /// <summary>
    /// For example, suppose no rule passes with the flag true, but one rule is found with false.
    /// Its error from GetRuleValidationError becomes a LicenseValidationError that carries the
    /// key's customer info. If even the false lookup finds nothing, the fixed error fhz is used
    /// instead.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] {
      1,
      1})]
    internal static Types.LicenseResultInternal Resolve(EnvironmentInfo environmentInfo, LicenseKey.LicenseKeyData key)
    {
      // The environment is converted once, and the same value is given to both chooser calls and
      // to validation, so every step sees one environment.
      Types.EnvironmentInfoInternal tmpenv = Types.EnvironmentInfoInternal.dkq(environmentInfo);
      FSharpOption<LicenseRules.LicenseRule> maybeRule = LicenseRulesChooser.dii(true, tmpenv, key.rules);
      if (maybeRule == null)
      {
        FSharpOption<LicenseRules.LicenseRule> fsOption = LicenseRulesChooser.dii(false, tmpenv, key.rules);
        // dhb turns the rule-level error into the ValidationError that LicenseError expects.
        Types.ValidationError err = LicenseRules.RuleValidationError.dhb(fsOption == null ? LicenseRules.RuleValidationError.fhz : KeyResolver.GetRuleValidationError(fsOption.Value, tmpenv));
        return Types.LicenseResultInternal.dof(Types.LicenseError.NewLicenseValidationError(err, key.customerInfo));
      }
      else
      {
        FSharpOption<LicenseRules.LicenseRule> fsOption = maybeRule;
        return KeyResolver.CreateLicenseResult(fsOption.Value, key, tmpenv);
      }
    }

    /// <summary>
    /// Keeps the dynamic rules in key.rules.dgq whose dhy accepts the server hashes, then returns
    /// each kept rule's licensePack in the same order. If no rule matches, the result is an empty
    /// array.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] {
      1,
      1})]
    internal static Types.LicensePack[] GetLicensePacks(ServerEnvironmentInfo environmentInfo, LicenseKey.LicenseKeyData key)
    {
      Types.ServerAccountHashes serverEnvInfo = Types.ServerAccountHashes.dos(environmentInfo);
      LicenseRules.DynamicLicenseRule[] licenses =
        Microsoft.FSharp.Collections.ArrayModule.Filter<LicenseRules.DynamicLicenseRule>((Microsoft.FSharp.Core.FSharpFunc<LicenseRules.DynamicLicenseRule, bool>)new KeyResolver.DynamicLicenseRuleFilter(serverEnvInfo), key.rules.dgq);
      LicenseRules.DynamicLicenseRule[] fsarr = licenses;
      // This checks the filtered array, not key.rules.dgq itself.
      if (fsarr == null)
      {
        throw new ArgumentNullException(fp.cja(-1604468466));
      }
      else
      {
        // The output is sized to the filtered array and filled index by index, so it stays
        // one-to-one with the kept rules.
        Types.LicensePack[] licensePacks = new Types.LicensePack[fsarr.Length];
        int i = 0;
        for (; i < licensePacks.Length;)
        {
          licensePacks[i] = licenses[i].licensePack;
          i = i + 1;
        }
        return licensePacks;
      }
    }

    /// <summary>
    /// Mirrors GetLicensePacks, but over key.rules.dgr, taking each kept rule's advancedSpacesPack.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] {
      1,
      1})]
    internal static Types.AdvancedSpacesPack[] GetAdvancedSpacesPacks(ServerEnvironmentInfo environmentInfo, LicenseKey.LicenseKeyData key)
    {
      Types.ServerAccountHashes serverEnvInfo = Types.ServerAccountHashes.dos(environmentInfo);
      LicenseRules.AdvancedSpacesRule[] licenses =
        Microsoft.FSharp.Collections.ArrayModule.Filter<LicenseRules.AdvancedSpacesRule>((Microsoft.FSharp.Core.FSharpFunc<LicenseRules.AdvancedSpacesRule, bool>)new KeyResolver.AdvancedSpacesRuleFilter(serverEnvInfo), key.rules.dgr);
      LicenseRules.AdvancedSpacesRule[] fsarr = licenses;
      if (fsarr == null)
      {
        throw new ArgumentNullException(fp.cja(-1604468466));
      }
      else
      {
        Types.AdvancedSpacesPack[] advSpacesPacks = new Types.AdvancedSpacesPack[fsarr.Length];
        int i = 0;
        for (; i < advSpacesPacks.Length;)
        {
          advSpacesPacks[i] = licenses[i].advancedSpacesPack;
          i = i + 1;
        }
        return advSpacesPacks;
      }
    }

    /// <summary>
    /// An F# function object that captures the server hashes so ArrayModule.Filter can call dhy on
    /// each rule. It is marked Serializable, so the captured field must stay serializable.
    /// </summary>
    [Serializable]
    internal sealed class AdvancedSpacesRuleFilter : FSharpFunc<LicenseRules.AdvancedSpacesRule, bool>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public readonly Types.ServerAccountHashes serverEnvInfo;

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal AdvancedSpacesRuleFilter(Types.ServerAccountHashes serverEnvInfo)
      {
        this.serverEnvInfo = serverEnvInfo;
      }

      public override bool Invoke(LicenseRules.AdvancedSpacesRule rule)
      {
        return rule.dhy(this.serverEnvInfo);
      }
    }

    /// <summary>
    /// Same closure shape as AdvancedSpacesRuleFilter, applied to dynamic license rules.
    /// </summary>
    [Serializable]
    internal sealed class DynamicLicenseRuleFilter : FSharpFunc<LicenseRules.DynamicLicenseRule, bool>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public readonly Types.ServerAccountHashes serverEnvInfo;

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal DynamicLicenseRuleFilter(Types.ServerAccountHashes serverEnvInfo)
      {
        this.serverEnvInfo = serverEnvInfo;
      }

      public override bool Invoke(LicenseRules.DynamicLicenseRule rule)
      {
        return rule.dhy(this.serverEnvInfo);
      }
    }
  }


  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  internal static class LicenseKey
  {
    /// <summary>
    /// A record holding a key's rule set, demo flag and customer info, which KeyResolver reads
    /// directly through these fields.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    internal sealed class LicenseKeyData
    {
      internal LicenseRules.awq rules;
      internal bool isDemoLicense;
      internal Types.CustomerInfo customerInfo;

      internal Types.CustomerInfo GetCustomerInfo()
      {
        return this.customerInfo;
      }

      internal LicenseRules.awq GetRules()
      {
        return this.rules;
      }

      internal bool GetIsDemoLicense()
      {
        return this.isDemoLicense;
      }

      /// <summary>
      /// These wrap the same chooser call that Resolve makes inline, with the flag true here and
      /// false in FindAnyRule. Changing the chooser's contract affects both paths.
      /// </summary>
      internal FSharpOption<LicenseRules.LicenseRule> FindValidRule(Types.EnvironmentInfoInternal machineEnvInfo)
      {
        return LicenseRulesChooser.dii(true, machineEnvInfo, this.rules);
      }

      internal FSharpOption<LicenseRules.LicenseRule> FindAnyRule(Types.EnvironmentInfoInternal machineEnvInfo)
      {
        return LicenseRulesChooser.dii(false, machineEnvInfo, this.rules);
      }
    }
  }
}
