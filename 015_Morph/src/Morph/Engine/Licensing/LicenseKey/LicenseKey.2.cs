/*
 * Evaluates a license's rules against an environment and picks one rule to report. License keeps
 * the full rule array, and each query method runs that array through one of the nested predicate
 * classes with ArrayModule.Filter, which returns a new array. SelectBestRule drops dynamic rules
 * and keeps the highest-ranked remaining rule according to CompareRules. CompareRules ranks
 * ServerEnterprise first, then ServerForTeams, then Professional, then Plus, and breaks ties
 * within a kind by expiration date or by ewp. GetValidationError turns the best account-matching
 * failed rule into a RuleValidationError.
 */
using Morph.Engine.Licensing.Types;
using Microsoft.FSharp.Core;
using System;
using Microsoft.FSharp.Collections;

namespace Morph.Engine.Licensing.LicenseKey
{
    internal static class LicenseKey
    {
        [Serializable]
        internal sealed class License
        {
            /// <summary>
            /// Full rule list, kept unfiltered; the environment-specific subsets are recomputed on
            /// each call rather than stored.
            /// </summary>
            internal LicenseRules.Rule[] rules;
            internal bool isDemoLicense;
            internal Morph.Engine.Licensing.Types.CustomerInfo customerInfo;
            internal Morph.Engine.Licensing.Types.CustomerInfo GetCustomerInfo()
            {
                return this.customerInfo;
            }

            internal LicenseRules.Rule[] GetRules()
            {
                return this.rules;
            }

            internal bool IsDemoLicense()
            {
                return this.isDemoLicense;
            }

            /// <summary>
            /// Rules whose account matches envInfo, whether or not they pass Validate.
            /// </summary>
            internal LicenseRules.Rule[] GetMatchingRules(EnvironmentInfoInternal envInfo)
            {
                LicenseRules.Rule[] allRules = this.rules;
                FSharpFunc<LicenseRules.Rule, bool> func = new MatchingRuleFilter(envInfo);
                return ArrayModule.Filter<LicenseRules.Rule>(func, allRules);
            }

            /// <summary>
            /// Rules for which Validate returns None; unlike GetMatchingFailedRules, account
            /// matching is not checked here.
            /// </summary>
            internal LicenseRules.Rule[] GetValidRules(EnvironmentInfoInternal envInfo)
            {
                LicenseRules.Rule[] allRules = this.rules;
                FSharpFunc<LicenseRules.Rule, bool> func = new ValidRuleFilter(envInfo);
                return ArrayModule.Filter<LicenseRules.Rule>(func, allRules);
            }

            /// <summary>
            /// Rules whose account matches but which fail Validate; the validation error is derived
            /// from these.
            /// </summary>
            internal LicenseRules.Rule[] GetMatchingFailedRules(EnvironmentInfoInternal envInfo)
            {
                LicenseRules.Rule[] allRules = this.rules;
                FSharpFunc<LicenseRules.Rule, bool> func = new MatchingFailedRuleFilter(envInfo);
                return ArrayModule.Filter<LicenseRules.Rule>(func, allRules);
            }

            /// <summary>
            /// Returns null (F# None) when no non-dynamic rule remains, and returns a single static
            /// rule directly without comparing.
            /// </summary>
            internal static FSharpOption<LicenseRules.Rule> SelectBestRule(LicenseRules.Rule[] rules)
            {
                {
                    // Dynamic rules never take part in the ranking.
                    LicenseRules.Rule[] staticRules = ArrayModule.Filter(new StaticRuleFilter(), rules);
                    if (staticRules.Length == 0)
                        return null;
                    if (staticRules.Length == 1)
                        return FSharpOption<LicenseRules.Rule>.Some(staticRules[0]);
                    {
                        // Mutable cell holding the current best, seeded with the first static
                        // rule.
                        FSharpRef<LicenseRules.Rule> best = new FSharpRef<LicenseRules.Rule>(staticRules[0]);
                        // Best is replaced only on a strictly greater comparison, so among
                        // equal-ranked rules the earliest in the array wins. Example: for [Plus,
                        // Professional, Professional expiring later], index 1 outranks Plus and
                        // index 2 then outranks index 1 by date, so the third rule is returned.
                        for (int i = 0, loopTo = staticRules.Length - 1; i <= loopTo; i++)
                        {
                            LicenseRules.Rule candidate = staticRules[i];
                            if (LicenseKey.CompareRules(candidate, best.contents) > 0)
                                best.contents = candidate;
                        }

                        return FSharpOption<LicenseRules.Rule>.Some(best.contents);
                    }
                }
            }

            /// <summary>
            /// Best rule that validates, ignoring account match; None when no valid static rule
            /// exists.
            /// </summary>
            internal FSharpOption<LicenseRules.Rule> GetBestValidRule(EnvironmentInfoInternal envInfo)
            {
                LicenseKey.License license = this;
                LicenseRules.Rule[] validRules = license.GetValidRules(envInfo);
                return LicenseKey.License.SelectBestRule(validRules);
            }

            internal FSharpOption<LicenseRules.Rule> GetBestMatchingFailedRule(EnvironmentInfoInternal envInfo)
            {
                LicenseKey.License license = this;
                LicenseRules.Rule[] failedRules = license.GetMatchingFailedRules(envInfo);
                return LicenseKey.License.SelectBestRule(failedRules);
            }

            /// <summary>
            /// Returns ebk when no account-matching static rule failed validation; otherwise maps
            /// the kind of the best failed rule to an error value.
            /// </summary>
            internal LicenseRules.RuleValidationError GetValidationError(EnvironmentInfoInternal envInfo)
            {
                LicenseKey.License license = this;
                LicenseRules.Rule[] failedRules = license.GetMatchingFailedRules(envInfo);
                FSharpOption<LicenseRules.Rule> bestRuleOption = LicenseKey.License.SelectBestRule(failedRules);
                if (bestRuleOption == null)
                    return LicenseRules.RuleValidationError.ebk;
                FSharpOption<LicenseRules.Rule> option = bestRuleOption;
                LicenseRules.Rule value = option.Value;
                {
                    // The two server kinds and Professional all map to ebm, while a Plus rule
                    // yields an error built by clg from its own ewp value.
                    if (value is LicenseRules.ServerEnterpriseRule)
                        return LicenseRules.RuleValidationError.ebm;

                    if (value is LicenseRules.ServerForTeamsRule)
                        return LicenseRules.RuleValidationError.ebm;

                    if (value is LicenseRules.ProfessionalRule)
                        return LicenseRules.RuleValidationError.ebm;

                    if (value is LicenseRules.PlusRule plusRule)
                        return LicenseRules.RuleValidationError.clg(plusRule.ewp());

                    // Reached by any best rule of another kind.
                    throw new Exception("cka");
                }
            }
        }

        [Serializable]
        internal sealed class MatchingFailedRuleFilter : FSharpFunc<LicenseRules.Rule, bool>
        {
            /// <summary>
            /// Environment captured at construction and read on every Invoke.
            /// </summary>
            public EnvironmentInfoInternal envInfo = null;

            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal MatchingFailedRuleFilter(EnvironmentInfoInternal envInfo)
            {
                this.envInfo = envInfo;
            }

            /// <summary>
            /// True only when the account matches and Validate returns an error; for an unmatched
            /// account, Validate is never called.
            /// </summary>
            public override bool Invoke(LicenseRules.Rule rule)
            {
                EnvironmentInfoInternal envInfo = this.envInfo;
                if (rule.IsAccountMatches(envInfo) == false)
                    return false;
                else
                {
                    EnvironmentInfoInternal envInfo2 = this.envInfo;
                    FSharpOption<LicenseRules.RuleValidationError> error = rule.Validate(envInfo2);
                    if (error == null)
                        return false;
                    else
                        return true;
                }
            }
        }

        [Serializable]
        internal sealed class MatchingRuleFilter : FSharpFunc<LicenseRules.Rule, bool>
        {
            public EnvironmentInfoInternal envInfo = null;

            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal MatchingRuleFilter(EnvironmentInfoInternal envInfo)
            {
                this.envInfo = envInfo;
            }

            /// <summary>
            /// Matches on account alone, without validating.
            /// </summary>
            public override bool Invoke(LicenseRules.Rule rule)
            {
                return rule.IsAccountMatches(this.envInfo);
            }
        }

        [Serializable]
        internal sealed class ValidRuleFilter : FSharpFunc<LicenseRules.Rule, bool>
        {
            public EnvironmentInfoInternal envInfo = null;

            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal ValidRuleFilter(EnvironmentInfoInternal envInfo)
            {
                this.envInfo = envInfo;
            }

            public override bool Invoke(LicenseRules.Rule rule)
            {
                EnvironmentInfoInternal envInfo = this.envInfo;
                // A null option is None, meaning the rule passed validation.
                FSharpOption<LicenseRules.RuleValidationError> error = rule.Validate(envInfo);
                if (error == null)
                    return true;
                else
                    return false;
            }
        }

        [Serializable]
        internal sealed class StaticRuleFilter : FSharpFunc<LicenseRules.Rule, bool>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal StaticRuleFilter()
            {
            }

            /// <summary>
            /// Keeps every rule that is not a DynamicLicenseRule.
            /// </summary>
            public override bool Invoke(LicenseRules.Rule rule) => rule is LicenseRules.DynamicLicenseRule == false;
        }

        /// <summary>
        /// Returns a positive number when first outranks second and a negative one when it ranks
        /// lower. Two rules of the same kind are compared by expiration date, where the later date
        /// wins, or by ewp for Plus rules. The order also holds in reverse: for example,
        /// ServerForTeams against ServerEnterprise gives -1, and ServerEnterprise against
        /// ServerForTeams gives 1.
        /// </summary>
        internal static int CompareRules(LicenseRules.Rule first, LicenseRules.Rule second)
        {
            {
                // ServerEnterprise outranks every other kind.
                if (first is LicenseRules.ServerEnterpriseRule SrvEntRule1)
                {
                    if (second is LicenseRules.ServerEnterpriseRule SrvEntRule2)
                        return DateTime.Compare(SrvEntRule1.expirationDate, SrvEntRule2.expirationDate);
                    else
                        return 1;
                }
                else if (first is LicenseRules.ServerForTeamsRule SrvTeamsRule1)
                {
                    // ServerForTeams loses only to ServerEnterprise and beats any other kind of
                    // second rule.
                    if (second is LicenseRules.ServerEnterpriseRule)
                        return -1;
                    else if (second is LicenseRules.ServerForTeamsRule SrvTeamsRule2)
                        return DateTime.Compare(SrvTeamsRule1.expirationDate, SrvTeamsRule2.expirationDate);
                    else
                        return 1;
                }
                else if (first is LicenseRules.ProfessionalRule ProfRule1)
                {
                    // Professional ranks below both server kinds and above Plus.
                    if (second is LicenseRules.ServerEnterpriseRule)
                        return -1;
                    else if (second is LicenseRules.ServerForTeamsRule)
                        return -1;
                    else if (second is LicenseRules.ProfessionalRule ProfRule2)
                        return DateTime.Compare(ProfRule1.expirationDate, ProfRule2.expirationDate);
                    else if (second is LicenseRules.PlusRule)
                        return 1;
                    else if (first is LicenseRules.PlusRule)
                        return -1;
                    else
                        throw new Exception("cka");
                }
                else if (first is LicenseRules.PlusRule)
                {
                    // Plus ranks below every other kind of second rule.
                    if (!(second is LicenseRules.PlusRule plusRule))
                        return -1;
                    else
                    {
                        LicenseRules.PlusRule plusRule1 = plusRule;
                        var plusRule2 = first as LicenseRules.PlusRule;
                        // Compares first's ewp to second's, so the Plus rule whose ewp is greater
                        // under CompareTo ranks higher.
                        return plusRule2.ewp().CompareTo(plusRule1.ewp());
                    }
                }

                // Reached when first is none of the four ranked kinds.
                throw new Exception("cka");
            }
        }
    }
}
