/*
 * Holds a license key's rule set, demo flag and customer info, and answers which rule covers a
 * given runtime environment. FindRuleFor picks the rule list matching the environment kind,
 * searches it with that rule type's TryFind, and upcasts any hit to LicenseRule through the shared
 * selector objects. FindRule and FindRuleWithoutDemo fix the demo flag, and ValidateRule turns the
 * non-demo match into a RuleValidationError value.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Engine.Licensing.Types;

namespace Morph.Engine.Licensing.LicenseKey
{
    internal static class LicenseKey
    {
        internal sealed class LicenseKeyData
        {
            internal LicenseRules.LicenseRuleSet rules;
            internal bool isDemoLicense;
            internal CustomerInfo customerInfo;

            internal CustomerInfo GetCustomerInfo()
            {
                return customerInfo;
            }

            internal LicenseRules.LicenseRuleSet GetRules()
            {
                return rules;
            }

            internal bool IsDemo()
            {
                return isDemoLicense;
            }

            /// <summary>
            /// allowDemo is passed straight to each TryFind, so it decides whether demo rules may
            /// match.
            /// </summary>
            internal FSharpOption<LicenseRules.LicenseRule> FindRuleFor(bool allowDemo, EnvironmentInfoInternal environment)
            {
                if (environment is EnvironmentInfoInternal.CommandLine commandLine)
                {
                    // OptionModule.Map leaves None as None and upcasts a found rule, so all three
                    // branches share one return type.
                    return OptionModule.Map<LicenseRules.CommandLineWorkerRule, LicenseRules.LicenseRule>(
                        CommandLineWorkerRuleSelector.Instance,
                        LicenseRules.CommandLineWorkerRule.TryFind(allowDemo, commandLine.Item, rules.CommandLineWorkerRules));
                }
                if (environment is EnvironmentInfoInternal.Server server)
                {
                    return OptionModule.Map<LicenseRules.ServerRule, LicenseRules.LicenseRule>(
                        ServerRuleSelector.Instance,
                        LicenseRules.ServerRule.TryFind(allowDemo, server.Item, rules.ServerRules));
                }
                // Any environment that is neither CommandLine nor Server is taken to be Desktop; a
                // further environment case would throw InvalidCastException at this cast.
                EnvironmentInfoInternal.Desktop desktop = (EnvironmentInfoInternal.Desktop)environment;
                return OptionModule.Map<LicenseRules.DesktopRule, LicenseRules.LicenseRule>(
                    DesktopRuleSelector.Instance,
                    LicenseRules.DesktopRule.TryFind(allowDemo, desktop.Item, rules.DesktopRules));
            }

            internal FSharpOption<LicenseRules.LicenseRule> FindRule(EnvironmentInfoInternal environment)
            {
                // Lets demo rules match.
                return FindRuleFor(true, environment);
            }

            internal FSharpOption<LicenseRules.LicenseRule> FindRuleWithoutDemo(EnvironmentInfoInternal environment)
            {
                // Leaves demo rules out of the search.
                return FindRuleFor(false, environment);
            }

            /// <summary>
            /// Searches without demo rules, so a key whose only match is a demo rule yields
            /// RuleNotFound. Enterprise, Teams and Professional rules are Valid, a command-line
            /// rule is Valid unless restricted to a maximum version, and a Plus rule is always
            /// version limited.
            /// </summary>
            internal LicenseRules.RuleValidationError ValidateRule(EnvironmentInfoInternal environment)
            {
                FSharpOption<LicenseRules.LicenseRule> found = FindRuleFor(false, environment);
                if (found == null)
                {
                    return LicenseRules.RuleValidationError.RuleNotFound;
                }
                LicenseRules.LicenseRule rule = found.Value;
                if (rule is LicenseRules.ServerEnterpriseRule)
                {
                    return LicenseRules.RuleValidationError.Valid;
                }
                if (rule is LicenseRules.ServerForTeamsRule)
                {
                    return LicenseRules.RuleValidationError.Valid;
                }
                if (rule is LicenseRules.CommandLineWorkerRule commandLineRule)
                {
                    // Only the MaxVersion restriction limits the result, and every other
                    // restriction kind counts as Valid; a MaxVersion restriction carrying v gives
                    // VersionLimited(v).
                    if (commandLineRule.restriction is CommandLineWorkerRestriction.MaxVersion maxVersion)
                    {
                        return LicenseRules.RuleValidationError.NewVersionLimited(maxVersion.Item);
                    }
                    return LicenseRules.RuleValidationError.Valid;
                }
                if (rule is LicenseRules.ProfessionalRule)
                {
                    return LicenseRules.RuleValidationError.Valid;
                }
                if (rule is LicenseRules.PlusRule plusRule)
                {
                    return LicenseRules.RuleValidationError.NewVersionLimited(plusRule.GetMaxVersion());
                }
                // Reached by any rule type not matched above, so a new rule kind needs its own
                // branch here.
                throw new Exception(StringResolver.Resolve(-1725553932));
            }
        }

        /// <summary>
        /// Identity functions that only upcast a specific rule type to LicenseRule for
        /// OptionModule.Map; each is stateless and shared through Instance.
        /// </summary>
        internal sealed class DesktopRuleSelector : FSharpFunc<LicenseRules.DesktopRule, LicenseRules.LicenseRule>
        {
            internal static readonly DesktopRuleSelector Instance = new DesktopRuleSelector();

            internal DesktopRuleSelector()
            {
            }

            public override LicenseRules.LicenseRule Invoke(LicenseRules.DesktopRule rule)
            {
                return rule;
            }
        }

        internal sealed class CommandLineWorkerRuleSelector : FSharpFunc<LicenseRules.CommandLineWorkerRule, LicenseRules.LicenseRule>
        {
            internal static readonly CommandLineWorkerRuleSelector Instance = new CommandLineWorkerRuleSelector();

            internal CommandLineWorkerRuleSelector()
            {
            }

            public override LicenseRules.LicenseRule Invoke(LicenseRules.CommandLineWorkerRule rule)
            {
                return rule;
            }
        }

        internal sealed class ServerRuleSelector : FSharpFunc<LicenseRules.ServerRule, LicenseRules.LicenseRule>
        {
            internal static readonly ServerRuleSelector Instance = new ServerRuleSelector();

            internal ServerRuleSelector()
            {
            }

            public override LicenseRules.LicenseRule Invoke(LicenseRules.ServerRule rule)
            {
                return rule;
            }
        }
    }
}
