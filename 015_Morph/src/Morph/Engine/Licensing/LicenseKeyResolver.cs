/*
 * Turns a parsed license key pack into license results for the engine. LoadLicense converts the
 * public environment info and asks the key pack for a rule that fits it. With a rule, ToFeatures
 * and ToDetails map it into license info and feature flags; without one, the pack's validation
 * reason is wrapped in a validation error. GetValueLicensePacks separately lists the license packs
 * of dynamic rules that match a server account. ComputeDataFileHash hashes the key data file's
 * text as UTF-16 bytes.
 */
using System;
using System.Text;
using System.Linq;
using Morph.FSContracts.LicensingTypes;
using Morph.DataServices;

namespace Morph.Engine.Licensing
{
	static class LicenseKeyResolver
	{
        /// <summary>
        /// Only Item2 of the tuple is read; the string in Item1 plays no part in the hash.
        /// </summary>
        internal static string ComputeDataFileHash(ValueTuple<string, KeyFileResult> keyFileResult)
        {
            var murMurHash = new Morph.DataServices.MurMurHash3();

            if (keyFileResult.Item2 is KeyFileResult.FileError)
            {
                // A FileError hashes the bytes of an empty string, so every read failure yields
                // the same hash.
                return murMurHash.ComputeHash(new UnicodeEncoding().GetBytes(string.Empty));
            }
            else
            {
                // Any variant other than FileError or KeyData fails this cast with
                // InvalidCastException.
                var dataFileContent = ((KeyFileResult.KeyData)keyFileResult.Item2).Item;

                // Key data file is unicode text, so we hash unicode
                return murMurHash.ComputeHash(new UnicodeEncoding().GetBytes(dataFileContent));
            }
        }

        /// <summary>
        /// The fixed tiers step down in access. ServerEnterprise grants all eleven flags,
        /// ServerForTeams withholds the workgroup and MSSQL repositories, and Professional also
        /// withholds Core. Plus rules carry their own feature set, which FromRaw converts, and any
        /// other rule type throws.
        /// </summary>
        internal static Types.LicenseFeatures ToFeatures(LicenseRules.Rule licenseRule)
        {
            switch (licenseRule)
            {
                case LicenseRules.ServerEnterpriseRule _:
                    return new Types.LicenseFeatures(
                        hasAccessToApp: true,
                        hasAccessToCron: true,
                        hasAccessToTelegramReceiveBot: true,
                        hasAccessToTelegramSendBot: true,
                        hasAccessToWindowsService: true,
                        hasAccessToHttpActionHandler: true,
                        hasAccessToHttpServer: true,
                        hasAccessToRabbitMqServer: true,
                        hasAccessToCore: true,
                        hasAccessToWorkgroupRepository: true,
                        hasAccessToMssqlRepository: true);

                case LicenseRules.ServerForTeamsRule _:
                    return new Types.LicenseFeatures(
                        hasAccessToApp: true,
                        hasAccessToCron: true,
                        hasAccessToTelegramReceiveBot: true,
                        hasAccessToTelegramSendBot: true,
                        hasAccessToWindowsService: true,
                        hasAccessToHttpActionHandler: true,
                        hasAccessToHttpServer: true,
                        hasAccessToRabbitMqServer: true,
                        hasAccessToCore: true,
                        hasAccessToWorkgroupRepository: false,
                        hasAccessToMssqlRepository: false);

                case LicenseRules.ProfessionalRule _:
                    return new Types.LicenseFeatures(
                        hasAccessToApp: true,
                        hasAccessToCron: true,
                        hasAccessToTelegramReceiveBot: true,
                        hasAccessToTelegramSendBot: true,
                        hasAccessToWindowsService: true,
                        hasAccessToHttpActionHandler: true,
                        hasAccessToHttpServer: true,
                        hasAccessToRabbitMqServer: true,
                        hasAccessToCore: false,
                        hasAccessToWorkgroupRepository: false,
                        hasAccessToMssqlRepository: false);

                case LicenseRules.PlusRule plusRule:
                    return Types.LicenseFeatures.FromRaw(plusRule.features);

                default:
                    throw new Exception("Validation failed");
            }
        }

        /// <summary>
        /// Handles the same rule cases as ToFeatures. The three fixed tiers pass only their
        /// expiration date, a Plus rule passes its converted license pack, and any other rule
        /// throws.
        /// </summary>
        internal static Types.LicenseDetails ToDetails(LicenseRules.Rule licenseRule)
        {
            switch (licenseRule)
            {
                case LicenseRules.ServerEnterpriseRule serv:
                   return Types.LicenseDetails.NewServerEnterprise(serv.expirationDate);

                case LicenseRules.ServerForTeamsRule servTem:
                    return Types.LicenseDetails.NewServerForTeams(servTem.expirationDate);

                case LicenseRules.ProfessionalRule professional:
                    return Types.LicenseDetails.NewProfessional(professional.expirationDate);

                case LicenseRules.PlusRule plus:
                    return Types.LicenseDetails.NewPlus(plus.toLicensePack());

                default:
                    throw new Exception("Validation failed");
            }
        }

        /// <summary>
        /// Features are computed once and returned both in internal form and, through
        /// LicensePublicFeatures.FromInternal, inside the public info, so both views come from the
        /// same rule. Customer info and the demo flag come from the key pack, not from the rule.
        /// </summary>
        internal static PrivateTypes.LicenseResultInternal GetInternalLicense(LicenseRules.Rule licenseRule, LicenseKey.KeyPack keyPack, PrivateTypes.EnvironmentInfoInternal internalEnvInfo)
        {
            var features = ToFeatures(licenseRule);

            var info = new Types.LicenseInfo(
                customerInfo: keyPack.customerInfo,
                details: ToDetails(licenseRule),
                features: Types.LicensePublicFeatures.FromInternal(features),
                isDemo: keyPack.isDemoLicense
            );

            return PrivateTypes.LicenseResultInternal.NewSuccess(info, features);
        }

        internal static PrivateTypes.LicenseResultInternal LoadLicense(EnvironmentInfo serviceInfo, LicenseKey.KeyPack keyPack)
        {
            var internalEnvInfo = PrivateTypes.EnvironmentInfoInternal.FromPublic(serviceInfo);
            // The null check below treats a null result from safePickRule as no rule fitting this
            // environment.
            var matchingRule = LicenseKey.KeyPack.safePickRule(keyPack.pickRule(internalEnvInfo));

            if (matchingRule == null)
            {
                // With no match, the pack is validated again against the same environment to get
                // the public reason. That reason is returned with the customer info as a
                // LicenseValidationError.
                var reason = keyPack.validateAgainstEnvironment(internalEnvInfo).toPublicTypes();
                return PrivateTypes.LicenseResultInternal.NewSuccess(Types.LicenseError.NewLicenseValidationError(reason, keyPack.customerInfo));
            }

            return GetInternalLicense(matchingRule.Value, keyPack, internalEnvInfo);
        }

        /// <summary>
        /// Only server environments can yield packs; every other environment gets an empty array.
        /// </summary>
        internal static Types.LicensePack[] GetValueLicensePacks(EnvironmentInfo envInfo, LicenseKey.KeyPack keyPack)
        {
            var internalEnvInfo = PrivateTypes.EnvironmentInfoInternal.FromPublic(envInfo);

            if (envInfo is EnvironmentInfo.Server)
            {
                    // The type filter runs first, so IsAccountMatches is called only on dynamic
                    // rules and the cast in the loop below cannot fail. The pack's rule order is
                    // kept.
                    var filteredRules = keyPack.rules
                                                  .Where((rule) => rule is LicenseRules.DynamicLicenseRule)
                                                  .Where(rule => rule.IsAccountMatches(internalEnvInfo))
                                                  .ToArray();

                if (filteredRules == null)
                {
                    throw new ArgumentNullException("Validation failed");
                }

                var filteredDynamicRules = new Types.LicensePack[filteredRules.Length];

                // Copies each matching rule's license pack into the result at the same index.
                for (int index = 0; index < filteredDynamicRules.Length; index++)
                {
                    filteredDynamicRules[index] = ((LicenseRules.DynamicLicenseRule)filteredRules[index]).licensePack;
                }

                return filteredDynamicRules;
            }

            return new Types.LicensePack[] { };
        }

    }
}
