/*
 * Builds a plain-text diagnostic report on how a license context resolves: the engine and client
 * license results, the environment with its hashed account values, the current date, and the
 * decoded key file with per-rule match checks. GetDebugInfo is the entry point. It derives the
 * internal environment from the context once and passes it down through the key file, key data and
 * key text formatters, so every rule check compares against the same hashes. F# union values are
 * unpacked by type tests and casts, and most dispatchers fall back to a fixed string when no
 * tested case matches. Sections are joined with "\r\n", while StringBuilder.AppendLine uses
 * Environment.NewLine.
 */
namespace Morph.Engine.Licensing
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Text;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Collections;
    using Morph.Engine.Licensing.Types;
    
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(
        global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    internal static partial class DebugInfo
    {
        /// <summary>
        /// Maps a license detail case to a one-line label. Plus shows its version. The three dated
        /// cases show their expiration date in the round-trip "o" format (ISO 8601 with seven
        /// fractional digits).
        /// </summary>
        internal static string _LicenseDetailsAsText(LicenseDetails licenseDetails)
        {
            // Free is tested first, so a Free value returns before any cast is attempted.
            if (licenseDetails.IsFree == true)
                return "Free";

            if (licenseDetails.IsPlus == true)
            {
                // The cast is valid only because IsPlus was true. Each later branch pairs its Is
                // test with the matching cast in the same way.
                LicenseDetails.Plus plus = ((LicenseDetails.Plus)licenseDetails);
                Version version  = plus.Item;
                
                return $"Plus with version {version}";
            }

            if (licenseDetails.IsProfessional == true)
            {
                LicenseDetails.Professional professional = ((LicenseDetails.Professional)licenseDetails);
                DateTime expirationDate = professional.Item;
                
                return $"Professional with expiration date {expirationDate:o}";
            }

            if (licenseDetails.IsServerEnterprise == true)
            {
                LicenseDetails.ServerEnterprise serverEnterprise = ((LicenseDetails.ServerEnterprise)licenseDetails);
                DateTime expirationDate = serverEnterprise.Item;
                
                return $"Server Enterprise with expiration date {expirationDate:o}";
            }

            if (licenseDetails.IsServerForTeams == true)
            {
                LicenseDetails.ServerForTeams serverForTeams = ((LicenseDetails.ServerForTeams)licenseDetails);
                DateTime expirationDate = serverForTeams.Item;
                
                return $"Server For Teams with expiration date {expirationDate:o}";
            }

            // Reached for any case none of the tests above matched, which is labelled the same as
            // Free.
            return "Free";
        }

        /// <summary>
        /// Uses two-level dispatch. A LicenseKeyError is labelled by its KeyError case. Anything
        /// else is cast straight to LicenseValidationError, so an error of another case type would
        /// throw InvalidCastException at that cast.
        /// </summary>
        internal static string _LicenseErrorAsText(LicenseError error)
        {
            if (error is LicenseError.LicenseKeyError)
            {
                LicenseError.LicenseKeyError licenseKeyError = ((LicenseError.LicenseKeyError)error);
                KeyError keyError = licenseKeyError.Item;
                
                // Cases without a payload are tested through their Is properties. Cases that carry
                // a payload are tested with `is` and then cast, so their Item can be read.
                if (keyError.IsNotSpecified == true)
                    return "KeyError.NotSpecified";

                if (keyError.IsWrongExtension == true)
                    return "KeyError.WrongExtension";

                if (keyError.IsMissing == true)
                    return "KeyError.Missing";

                if (keyError is KeyError.NotAccessible)
                {
                    KeyError.NotAccessible notAccessible = ((KeyError.NotAccessible)keyError);
                    Exception exception = notAccessible.Item;
                    
                    // Only the exception's Message is shown, not its type or stack trace.
                    return $"KeyError.NotAccessible: {exception.Message}";
                }

                if (keyError is KeyError.Unreadable)
                {
                    KeyError.Unreadable unreadable = ((KeyError.Unreadable)keyError);
                    Exception exception = unreadable.Item;
                    
                    return $"KeyError.Unreadable: {exception.Message}";
                }

                if (keyError is KeyError.Invalid)
                {
                    KeyError.Invalid invalid = ((KeyError.Invalid)keyError);
                    string message = invalid.Item;
                    
                    return $"KeyError.Invalid: {message}";
                }

                // Fallback label for any KeyError case not matched above.
                return "KeyError.NotSpecified";
            }

            LicenseError.LicenseValidationError licenseValidationError = ((LicenseError.LicenseValidationError)error);
            // Only Item1 of the validation error case is read and formatted.
            ValidationError validationError = licenseValidationError.Item1;
            
            if (validationError.IsAccountMissing == true)
                return "AccountMissing";

            if (validationError.IsExpired == true)
                return "Expired";

            if (validationError is ValidationError.InvalidVersion)
            {
                ValidationError.InvalidVersion invalidVersion = ((ValidationError.InvalidVersion)validationError);
                Version version = invalidVersion.Item;
                
                return $"InvalidVersion:  {version}";
            }

            if (validationError.IsDemoKeyOverused == true)
                return "DemoKeyOverused";

            // Fallback label for any ValidationError case not matched above.
            return "AccountMissing";
        }

        /// <summary>
        /// Packs the nine feature flags into bits. BitArray places array[0] (Batch) in bit 0 of
        /// bytes[0], array[1] in bit 1, and so on. For example, Batch and DownloadData set gives
        /// bits 0 and 2, so the byte is 0x05.
        /// </summary>
        internal static string _LicenseFeaturesAsText(LicenseFeatures features)
        {
            bool[] array =
                new bool[]
                    {
                        features.Batch,
                        features.MindsightPro,
                        features.DownloadData,
                        features.GoogleDataDrivers,
                        features.QuickBooksODBC,
                        features.FlatFileDataDrivers,
                        features.MicrosoftExchangeDataDriver,
                        features.ExcelDataDrivers,
                        features.SpreadsheetIntegration
                    };
            BitArray bitArray = new BitArray(array);

            // Rounds the bit count up to whole bytes: 9 / 8 = 1.125, and its ceiling is 2. CopyTo
            // into a byte[] needs at least this many bytes.
            decimal byteCount = Math.Ceiling(Convert.ToDecimal(bitArray.Length) / 8);
            byte[]  bytes     = ArrayModule.ZeroCreate<byte>((int) byteCount);
            
            // copy the contents of bit array to byte[]
            bitArray.CopyTo(bytes, 0);

            // The X4 format pads to four hex digits, so a byte value of 0x05 is printed as
            // "0x0005".
            return $"0x{bytes[0]:X4}";
        }
        
        /// <summary>
        /// Resolves the license for the engine through LicenseKeyResolver.ResolveLicenseForEngine
        /// and labels the outcome. An error is described by _LicenseErrorAsText. A success is shown
        /// only as the feature bit mask.
        /// </summary>
        internal static string _LicenseResultAsText(FSContracts.LicensingTypes.LicenseContext licenseContext)
        {
            string text = "License key result" + "\r\n";
            
            // Resolution runs anew on each call. This method keeps no result between calls.
            LicenseResult licenseResult = LicenseKeyResolver.ResolveLicenseForEngine(licenseContext);

            string result;

            if (licenseResult is LicenseResult.Error)
            {
                LicenseResult.Error error = ((LicenseResult.Error)licenseResult);
                LicenseError licenseError = error.Item;
                
                result = _LicenseErrorAsText(licenseError);
            }
            else
            {
                // Any outcome that is not Error is assumed to be the LicenseFeatures case.
                LicenseResult.LicenseFeatures licenseFeatures = ((LicenseResult.LicenseFeatures)licenseResult);
                LicenseFeatures features = licenseFeatures.Item;
                
                result = "License: " + _LicenseFeaturesAsText(features);
            }

            return text + result + "\r\n";
        }

        /// <summary>
        /// Writes customer name and email, the detail label, and the two boolean flags, one per
        /// line. bool.ToString yields "True" or "False".
        /// </summary>
        internal static string _LicenseInfoAsText(LicenseInfo licenseInfo)
        {
            StringBuilder stringBuilder = new StringBuilder();

            return
                stringBuilder
                    .Append("CustomerName: ")
                    .AppendLine(licenseInfo.Customer.Name)
                    .Append("CustomerEmail: ")
                    .AppendLine(licenseInfo.Customer.Email)
                    .Append("License: ")
                    .AppendLine(_LicenseDetailsAsText(licenseInfo.Details))
                    .Append("CommandLineModeAllowed: ")
                    .AppendLine(licenseInfo.Features.CommandLineModeAllowed.ToString())
                    .Append("IsDemoLicense: ")
                    .AppendLine(licenseInfo.IsDemoLicense.ToString()).ToString();
        }

        /// <summary>
        /// Resolves the license for clients, which has three outcomes. The fallback-free outcome
        /// still carries a LicenseError, and that error is appended after the prefix so the reason
        /// for the fallback shows.
        /// </summary>
        internal static string _LicenseResultForClientsAsText(FSContracts.LicensingTypes.LicenseContext licenseContext)
        {
            string text = "License key result for clients" + "\r\n";

            LicenseResultForClients licenseResult = LicenseKeyResolver.ResolveLicenseForClients(licenseContext);
            LicenseResultForClients licenseResultForClients = licenseResult;
            
            string result;

            if (licenseResultForClients is LicenseResultForClients.FallbackFreeLicense)
            {
                LicenseResultForClients.FallbackFreeLicense fallbackFreeLicense = ((LicenseResultForClients.FallbackFreeLicense)licenseResult);
                LicenseError licenseError = fallbackFreeLicense.Item;

                result = "Fallback Free license. " + _LicenseErrorAsText(licenseError);
            }
            else if (licenseResultForClients is LicenseResultForClients.Error)
            {
                LicenseResultForClients.Error error = ((LicenseResultForClients.Error)licenseResult);
                LicenseError licenseError = error.Item;

                result = _LicenseErrorAsText(licenseError);
            }
            else
            {
                // The remaining outcome is assumed to be License and is rendered field by field
                // through _LicenseInfoAsText.
                LicenseResultForClients.License license = ((LicenseResultForClients.License)licenseResult);
                LicenseInfo licenseInfo = license.Item;

                result = _LicenseInfoAsText(licenseInfo);
            }

            return text + result + "\r\n";
        }

        /// <param name="internalEnvInfo"> Used only for debugging.</param>
        internal static string _EnvironmentInfoAsText(
            FSContracts.LicensingTypes.EnvironmentInfo envInfo,
            PrivateTypes.EnvironmentInfoInternal internalEnvInfo)
        {
            // Has two independent halves: the public environment values, then the internal hashes.
            // Each half picks Server or Desktop by testing its own argument, so the two halves are
            // chosen separately.
            StringBuilder stringBuilder = new StringBuilder();

            if (envInfo is FSContracts.LicensingTypes.EnvironmentInfo.Server)
            {
                FSContracts.LicensingTypes.EnvironmentInfo.Server server = ((FSContracts.LicensingTypes.EnvironmentInfo.Server)envInfo);
                FSContracts.LicensingTypes.ServerEnvironmentInfo serverEnvInfo = server.Item;
                
                stringBuilder =
                    stringBuilder
                        .AppendLine("Environment: Server")
                        .AppendLine($"Domain name: {serverEnvInfo.DomainName}")
                        .AppendLine($"Machine name: {serverEnvInfo.MachineName}")
                        .AppendLine($"GUID: {serverEnvInfo.ServerGUID}");
            }
            else
            {
                FSContracts.LicensingTypes.EnvironmentInfo.Desktop desktop = ((FSContracts.LicensingTypes.EnvironmentInfo.Desktop)envInfo);
                FSContracts.LicensingTypes.DesktopEnvironmentInfo desktopEnvInfo = desktop.Item;

                stringBuilder =
                    stringBuilder
                        .AppendLine("Environment: Desktop")
                        .AppendLine($"Domain name: {desktopEnvInfo.DomainName}")
                        .AppendLine($"Account name: {desktopEnvInfo.AccountName}")
                        .AppendLine($"Version: {desktopEnvInfo.AppVersion}");
            }

            // These hash lines can be set beside the rule hashes printed by _RuleAsText and the
            // Describe*RuleCheck methods.
            if (internalEnvInfo is PrivateTypes.EnvironmentInfoInternal.Server)
            {
                PrivateTypes.EnvironmentInfoInternal.Server server = ((PrivateTypes.EnvironmentInfoInternal.Server)internalEnvInfo);
                PrivateTypes.ServerAccountHashes serverAccountHashes = server.Item;
                
                stringBuilder =
                    stringBuilder
                        .AppendLine($"Domain hash: {serverAccountHashes.DomainHash}")
                        .AppendLine($"Machine name hash: {serverAccountHashes.MachineNameHash}")
                        .AppendLine($"GUID hash: {serverAccountHashes.GUIDHash}");
            }
            else
            {
                PrivateTypes.EnvironmentInfoInternal.Desktop desktop = ((PrivateTypes.EnvironmentInfoInternal.Desktop)internalEnvInfo);
                // The desktop internal case carries its hashes in Item1 and a version in Item2.
                Version version = desktop.Item2;
                PrivateTypes.DesktopAccountHashes desktopAccountHashes = desktop.Item1;
                
                stringBuilder =
                    stringBuilder
                        .AppendLine($"Domain hash: {desktopAccountHashes.DomainHash}")
                        .AppendLine($"Domain second hash: {desktopAccountHashes.DomainSecondHash}")
                        .AppendLine($"Account hash: {desktopAccountHashes.AccountHash}")
                        .AppendLine($"Account second hash: {desktopAccountHashes.AccountSecondHash}")
                        .AppendLine($"Internal version: {version}");
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Gives a one-line summary per rule type. Plus shows its version and features, and the
        /// others show the expiration date. Both server rule types read the same
        /// machineNameOrDomainHash and guidHash fields. Any other type is reported by its full type
        /// name.
        /// </summary>
        internal static string _RuleAsText(Rules.Rule rule)
        {
            if (rule is Rules.PlusRule)
            {
                Rules.PlusRule plusRule = ((Rules.PlusRule)rule);
                
                return
                    $"Plus rule. Domain hash: {plusRule.accountHashes.domainHash}; Account hash: {plusRule.accountHashes.accountHash}; Version: {plusRule.Version}; Features: {plusRule.features}";
            }

            if (rule is Rules.ProfessionalRule)
            {
                Rules.ProfessionalRule professionalRule = ((Rules.ProfessionalRule)rule);
                
                return
                    $"Professional rule. Domain hash: {professionalRule.accountHashes.domainHash}; Account hash: {professionalRule.accountHashes.accountHash}; Expiration date: {professionalRule.expirationDate:o}";
            }

            if (rule is Rules.ServerEnterpriseRule)
            {
                Rules.ServerEnterpriseRule serverEnterprise = ((Rules.ServerEnterpriseRule)rule);
                
                return
                    $"Server Enterprise rule. Machine name or domain hash: {serverEnterprise.accountHashes.machineNameOrDomainHash}; GUID hash: {serverEnterprise.accountHashes.guidHash}; Expiration date: {serverEnterprise.expirationDate:o}";
            }

            if (rule is Rules.ServerForTeamsRule)
            {
                Rules.ServerForTeamsRule serverForTeams = ((Rules.ServerForTeamsRule)rule);
                
                return
                    $"Server For Teams rule. Machine name or domain hash: {serverForTeams.accountHashes.machineNameOrDomainHash}; GUID hash: {serverForTeams.accountHashes.guidHash}; Expiration date: {serverForTeams.expirationDate:o}";
            }

            return $"Unsupported rule of type {rule.GetType().FullName}";
        }

        /// <summary>
        /// Equals resolves to object.Equals(object, object), which treats two nulls as equal and
        /// compares boxed values by their own Equals. For example, ("abc", "abc") gives "abc (from
        /// rule) is equal to abc (from env.)".
        /// </summary>
        internal static string DescribeValueComparison<T>(T fromRule, T fromEnv)
        {
            string info = Equals(fromRule, fromEnv) ? " is equal to " : " is not equal to ";

            return $"{fromRule} (from rule){info}{fromEnv} (from env.)";
        }

        /// <param name="envInfo"> Used only for debugging.</param>
        internal static string DescribePlusRuleCheck(PrivateTypes.EnvironmentInfoInternal envInfo, Rules.PlusRule rule)
        {
            // Every check description starts with the header from DescribeRuleWithEnvironment. The
            // check lines follow, each ending in "; " and a line break.
            string result = $"{DescribeRuleWithEnvironment(envInfo, rule)}" + "\r\n";

            // A Plus rule is checked only against a desktop environment. A server environment
            // produces the header and a single "Wrong environment" line.
            if (envInfo is PrivateTypes.EnvironmentInfoInternal.Server)
                return result + $"- Wrong environment;" + "\r\n";
            else
            {
                PrivateTypes.EnvironmentInfoInternal.Desktop desktop = ((PrivateTypes.EnvironmentInfoInternal.Desktop)envInfo);
                Version existingVersion = desktop.Item2;
                PrivateTypes.DesktopAccountHashes desktopAccountHashes = desktop.Item1;
                
                // The rule's single account hash is compared with both the first and the second
                // environment account hash. An empty rule hash is printed as "any account allowed:
                // True". The version verdict comes from rule.IsSupportedVersion, printed next to
                // both versions.
                return
                    result +
                    $"- Check account hash: {DescribeValueComparison(rule.accountHashes.accountHash, desktopAccountHashes.AccountHash)}" + "; " + "\r\n" +
                    $"- Check account second hash: {DescribeValueComparison(rule.accountHashes.accountHash, desktopAccountHashes.AccountSecondHash)}" + "; " + "\r\n" +
                    $"- Is any account allowed: {String.Equals(rule.accountHashes.accountHash, String.Empty)}" + "; " + "\r\n" +
                    $"- Is version allowed: {rule.IsSupportedVersion(existingVersion)}" + $", rule version: {rule.Version}" +  $", env. version: {existingVersion}" + "; " + "\r\n";
            }
        }

        /// <param name="envInfo"> Used only for debugging.</param>
        internal static string DescribeProfessionalRuleCheck(PrivateTypes.EnvironmentInfoInternal envInfo, Rules.ProfessionalRule rule)
        {
            // Follows the Plus check, but compares both the domain hash and the account hash
            // against each environment's first and second values, and adds an expiry line.
            string result = $"{DescribeRuleWithEnvironment(envInfo, rule)}" + "\r\n";

            if (envInfo is PrivateTypes.EnvironmentInfoInternal.Server)
                return result + $"- Wrong environment;" + "\r\n";
            else
            {
                PrivateTypes.EnvironmentInfoInternal.Desktop desktop = ((PrivateTypes.EnvironmentInfoInternal.Desktop)envInfo);
                PrivateTypes.DesktopAccountHashes desktopAccountHashes = desktop.Item1;
                
                // Expiry compares the rule date with today's local date at midnight using a strict
                // less-than. A rule date equal to today therefore prints "Is expired: False", and
                // it becomes True from the next day on.
                return
                    result +
                    $"- Check domain hash: {DescribeValueComparison(rule.accountHashes.domainHash, desktopAccountHashes.DomainHash)}" + "; " + "\r\n" +
                    $"- Check domain second hash: {DescribeValueComparison(rule.accountHashes.domainHash, desktopAccountHashes.DomainSecondHash)}" + "; " + "\r\n" +
                    $"- Check account hash: {DescribeValueComparison(rule.accountHashes.accountHash, desktopAccountHashes.AccountHash)}" + "; " + "\r\n" +
                    $"- Check account second hash: {DescribeValueComparison(rule.accountHashes.accountHash, desktopAccountHashes.AccountSecondHash)}" + "; " + "\r\n" +
                    $"- Is any domain allowed: {String.Equals(rule.accountHashes.domainHash, String.Empty)}" + "; " + "\r\n" +
                    $"- Is any account allowed: {String.Equals(rule.accountHashes.accountHash, String.Empty)}" + "; " + "\r\n" +
                    $"- Is expired: {rule.expirationDate < DateTime.Now.Date}" + $", rule date: {rule.expirationDate:o}" + "; " + "\r\n";
            }
        }

        /// <param name="envInfo"> Used only for debugging.</param>
        internal static string DescribeServerRuleCheck(PrivateTypes.EnvironmentInfoInternal envInfo, Rules.ServerRuleBase rule)
        {
            // Accepts the shared server rule base, so both enterprise and teams rules use it. A
            // desktop environment produces only the "Wrong environment" line.
            string result = $"{DescribeRuleWithEnvironment(envInfo, rule)}" + "\r\n";

            if (envInfo is PrivateTypes.EnvironmentInfoInternal.Desktop)
                return result + $"- Wrong environment;" + "\r\n";
            else
            {
                PrivateTypes.EnvironmentInfoInternal.Server server = ((PrivateTypes.EnvironmentInfoInternal.Server)envInfo);
                PrivateTypes.ServerAccountHashes serverAccountHashes = server.Item;
                
                // The rule's machineNameOrDomainHash is compared with both the environment's
                // domain hash and its machine name hash. The GUID hash is compared on its own, and
                // an empty rule value is printed as "any … allowed: True".
                return
                    result +
                    $"- Check domain hash: {DescribeValueComparison(rule.accountHashes.machineNameOrDomainHash, serverAccountHashes.DomainHash)}" + "; " + "\r\n" +
                    $"- Check machine name hash: {DescribeValueComparison(rule.accountHashes.machineNameOrDomainHash, serverAccountHashes.MachineNameHash)}" + "; " + "\r\n" +
                    $"- Check GUID hash: {DescribeValueComparison(rule.accountHashes.guidHash, serverAccountHashes.GUIDHash)}" + "; " + "\r\n" +
                    $"- Is any machine name allowed: {String.Equals(rule.accountHashes.machineNameOrDomainHash, String.Empty)}" + "; " + "\r\n" +
                    $"- Is any GUID allowed: {String.Equals(rule.accountHashes.guidHash, String.Empty)}" + "; " + "\r\n" +
                    $"- Is expired: {rule.expirationDate < DateTime.Now.Date}" + $", rule date: {rule.expirationDate:o}" + "; " + "\r\n";
            }
        }

        /// <param name="internalEnvInfo"> Used only for debugging.</param>
        internal static string _RuleValidationDetalisAsText(Rules.Rule rule, PrivateTypes.EnvironmentInfoInternal internalEnvInfo)
        {
            // Routes each rule type to its check description. Both server rule types go to
            // DescribeServerRuleCheck, and unknown types get the same "Unsupported rule" text as
            // _RuleAsText.
            if (rule is Rules.PlusRule)
            {
                Rules.PlusRule plusRule = ((Rules.PlusRule)rule);
                
                return DescribePlusRuleCheck(internalEnvInfo, plusRule);
            }

            if (rule is Rules.ProfessionalRule)
            {
                Rules.ProfessionalRule professionalRule = ((Rules.ProfessionalRule)rule);
                
                return DescribeProfessionalRuleCheck(internalEnvInfo, professionalRule);
            }

            if (rule is Rules.ServerEnterpriseRule)
            {
                Rules.ServerEnterpriseRule serverEnterprise = ((Rules.ServerEnterpriseRule)rule);
                
                return DescribeServerRuleCheck(internalEnvInfo, serverEnterprise);
            }

            if (rule is Rules.ServerForTeamsRule)
            {
                Rules.ServerForTeamsRule serverForTeams = ((Rules.ServerForTeamsRule)rule);
                
                return DescribeServerRuleCheck(internalEnvInfo, serverForTeams);
            }

            return $"Unsupported rule of type {rule.GetType().FullName}";
        }

        /// <param name="internalEnvInfo"> Used only for debugging.</param>
        internal static string _LicenseKeyAsText(
            LicenseKey.ParsedLicenseKey licenseKey,
            PrivateTypes.EnvironmentInfoInternal internalEnvInfo)
        {
            StringBuilder sb = new StringBuilder();

            // Picks the highest rule among those that match this environment and are valid, and
            // separately among the matching invalid ones. An F# option that is None appears as
            // null in C#, which the checks below rely on.
            FSharpOption<Rules.Rule> highesValidRule = LicenseKey.ParsedLicenseKey._GetHighestRule(licenseKey._MatchingValidRules(internalEnvInfo));
            FSharpOption<Rules.Rule> highesInvalidRule = LicenseKey.ParsedLicenseKey._GetHighestRule(licenseKey._MatchingInvalidRules(internalEnvInfo));

            sb =
                sb
                    .AppendLine($"Number: {licenseKey.customerInfo.Number}")
                    .AppendLine($"Name: {licenseKey.customerInfo.Name}")
                    .AppendLine($"Email: {licenseKey.customerInfo.Email}")
                    .AppendLine($"IsDemoLicense: {licenseKey.isDemoLicense}")
                    .AppendLine();

            // A valid rule takes precedence. The invalid one is shown only when no valid rule
            // matched, and a fixed message is printed when neither exists.
            if (highesValidRule == null)
            {
                if (highesInvalidRule == null)
                    sb = sb.AppendLine("No matching rules were found");
                else
                {
                    Rules.Rule rule = highesInvalidRule.Value;
                
                    sb = sb.AppendLine($"Highes invalid rule: {_RuleAsText(rule)}");
                }
            }
            else
            {
                Rules.Rule rule = highesValidRule.Value;
                
                sb = sb.AppendLine($"Highes valid rule: {_RuleAsText(rule)}");
            }
            
            sb = sb.AppendLine();

            // After the summary, every rule in the key is detailed, whether or not it matched the
            // environment.
            Rules.Rule[] array = licenseKey.rules;
            
            // A null rules array throws ArgumentNullException with parameter name "array" before
            // any rule is described.
            if (array == null)
                throw new ArgumentNullException("array");
            
            int num = array.Length;

            for (int index = 0; index < num; ++index)
            {
                Rules.Rule rule = array[index];
                
                // Appends this rule's validation details into the shared builder. The environment
                // passed is the same one used to pick the highest rules above.
                AppendRuleValidationDetails(internalEnvInfo, sb, rule);
            }

            return sb.ToString();
        }

        /// <param name="internalEnvInfo"> Used only for debugging.</param>
        internal static string _LicenseKeyDataAsText(string keyData, PrivateTypes.EnvironmentInfoInternal internalEnvInfo)
        {
            // The raw key content is echoed in full before the decoding outcome.
            string text = $"Key file content: {keyData}" + "\r\n";

            // Decode returns an F# Result. On error, only the exception message is reported and no
            // rule details follow.
            FSharpResult<LicenseKey.ParsedLicenseKey, Exception> decodedLicenseKey = LicenseKeyDecoder.Decode(keyData);

            string result;

            if (decodedLicenseKey.IsError == true)
            {
                Exception error = decodedLicenseKey.ErrorValue;
                
                result = $"Content of the key file can't be decoded: {error.Message}";
            }
            else
                result = _LicenseKeyAsText(decodedLicenseKey.ResultValue, internalEnvInfo);

            return text + result;
        }

        /// <param name="internalEnvInfo"> Used only for debugging.</param>
        internal static string _LicenseKeyFileDataAsText(
            FSharpOption<Tuple<string, FSContracts.LicensingTypes.KeyFileResult>> keyFileData,
            PrivateTypes.EnvironmentInfoInternal internalEnvInfo)
        {
            // None arrives as null and means no key file was specified. Some carries the path and
            // the outcome of reading that file.
            if (keyFileData != null)
            {
                var value           = keyFileData.Value;
                FSContracts.LicensingTypes.KeyFileResult keyFileResult = value.Item2;
                string               path                = value.Item1;

                if (keyFileResult is FSContracts.LicensingTypes.KeyFileResult.FileError)
                {
                    FSContracts.LicensingTypes.KeyFileResult.FileError fileError = ((FSContracts.LicensingTypes.KeyFileResult.FileError)keyFileResult);
                    FSContracts.LicensingTypes.KeyFileError keyFileError = fileError.Item;
                    FSContracts.LicensingTypes.KeyFileError keyFileError2 = keyFileError;
                    
                    // Three-way report on file errors. Missing and NotAccessible are tested
                    // explicitly, and every other file error case is reported as a wrong
                    // extension.
                    if (keyFileError2.IsMissing == true)
                        return $"Key file not found at {path}";
                    else if (keyFileError is FSContracts.LicensingTypes.KeyFileError.NotAccessible)
                    {
                        FSContracts.LicensingTypes.KeyFileError.NotAccessible notAccessible = ((FSContracts.LicensingTypes.KeyFileError.NotAccessible)keyFileError);
                        Exception exception = notAccessible.Item;
                    
                        return $"Key file at {path} found but it can't be accessed. Exception: {exception.Message}";
                    }
                    else
                        return $"Key file {path} has wrong extension";
                }
                else
                {
                    // The file was read, so its content is decoded and described together with the
                    // same internal environment.
                    FSContracts.LicensingTypes.KeyFileResult.KeyData keyData = ((FSContracts.LicensingTypes.KeyFileResult.KeyData)keyFileResult);
                    string data = keyData.Item;
                    
                    return _LicenseKeyDataAsText(data, internalEnvInfo);
                }
            }
            else
                return "Key file was not specified";
        }

        /// <summary> Debug info for  *.lic or *.msql validation used only for debugging</summary>
        internal static string GetDebugInfo(FSContracts.LicensingTypes.LicenseContext licenseContext)
        {
            // The context's Item is a tuple of the optional key file data and the environment
            // info.
            FSharpOption<Tuple<string, FSContracts.LicensingTypes.KeyFileResult>> keyFileData = licenseContext.Item.Item1;
            FSContracts.LicensingTypes.EnvironmentInfo                            envInfo     = licenseContext.Item.Item2;

            // The internal environment is built once here and shared by the environment section
            // and every rule check, so all hashes printed come from the same value.
            PrivateTypes.EnvironmentInfoInternal internalEnvInfo = PrivateTypes.EnvironmentInfoInternal.Create(envInfo);

            // Sections appear in this fixed order. The engine and client sections each resolve
            // from the context on their own, and the key file section decodes the key again. The
            // current date is printed so the expiry lines can be checked against it.
            string info =
                _LicenseResultAsText(licenseContext) + "\r\n" +
                _LicenseResultForClientsAsText(licenseContext) + "\r\n" +
                _EnvironmentInfoAsText(envInfo, internalEnvInfo) + "\r\n" +
                $"Current date: {DateTime.Now.Date:o}" + "\r\n" +
                _LicenseKeyFileDataAsText(keyFileData, internalEnvInfo);

            return info;
        }
    }
}
