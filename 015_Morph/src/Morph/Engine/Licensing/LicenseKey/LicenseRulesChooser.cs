/*
 * Chooses one license rule for the running environment from the rules carried by a license key.
 * ChooseRule switches on the environment case (command line, server or desktop) and passes that
 * environment's data and the matching rule array to a per-kind chooser. Each chooser first filters
 * the array with a closure that keeps a rule only when its account check passes and its validation
 * outcome agrees with the requested flag. An empty result gives None and a single survivor is
 * returned as is. Two or more survivors are folded pairwise by a reducer that keeps the better
 * rule of each pair. The nested classes are the F# function objects used for filtering, reducing
 * and widening the result to LicenseRule.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts;

namespace Morph.Engine.Licensing.LicenseKey
{
    static partial class LicenseRulesChooser
    {
        /// <summary>
        /// Ranks two desktop rules: a ProfessionalRule wins over a PlusRule, two ProfessionalRules
        /// are ranked by expiration date and two PlusRules by the version from geo(). For example,
        /// Professional(expiring March) against Professional(expiring June) returns the June rule.
        /// </summary>
        internal static LicenseRules.DesktopRule ChooseBetterDesktopRule(LicenseRules.DesktopRule a, LicenseRules.DesktopRule b)
        {
            if (a is LicenseRules.ProfessionalRule professionalRule)
            {
                if (b is LicenseRules.ProfessionalRule professionalRule1)
                {
                    var professionalRule2 = professionalRule;
                    // The later expiration wins; equal dates keep a, because only a strictly
                    // earlier a switches to b.
                    return DateTime.Compare(professionalRule2.expirationDate, professionalRule1.expirationDate) < 0 ? professionalRule1 : professionalRule2;
                }
                else if (b is LicenseRules.PlusRule)
                {
                    return professionalRule;
                }
                else if (a is LicenseRules.PlusRule)
                {
                    return b;
                }
                else
                {
                    throw new Exception("Impossible");
                }
            }
            else if (a is LicenseRules.PlusRule plusRule)
            {
                if (b is LicenseRules.PlusRule plusRule1)
                {
                    var plusRule2 = plusRule;
                    // The higher geo() version wins and equal versions keep a, so the fold keeps
                    // the earliest of equally ranked rules.
                    return LanguagePrimitives.HashCompare.GenericGreaterOrEqualIntrinsic<Version>(plusRule2.geo(), plusRule1.geo()) ? plusRule2 : plusRule1;
                }
                else
                {
                    // a is a PlusRule and b is not, so b is returned whatever its kind; for a
                    // ProfessionalRule b this is the Professional-over-Plus rule.
                    return b;
                }
            }
            else
            {
                throw new Exception("Impossible");
            }
        }

        /// <summary>
        /// Returns the best desktop rule that matches the account and whose validation outcome
        /// equals a, or None. With a = true only rules whose Validate gives no error survive; with
        /// a = false only rules that fail validation survive.
        /// </summary>
        internal static FSharpOption<LicenseRules.DesktopRule> ChooseDesktopRule(bool a, DesktopAccountHashes b, Version c, LicenseRules.DesktopRule[] d)
        {
            var envInfo = new Tuple<DesktopAccountHashes, Version>(b, c);
            // The account hashes and version are packed into one tuple because both
            // IsAccountMatches and Validate take this tuple.
            var generated = ArrayModule.Filter((FSharpFunc<LicenseRules.DesktopRule, bool>)new DesktopRuleFilter(a, envInfo), d);
            if (generated != null && generated.Length == 0)
            {
                // A null FSharpOption is F#'s None, and returning here also keeps Reduce from
                // being called on an empty array, which would throw.
                return null;
            }
            if (generated != null && generated.Length == 1)
            {
                return FSharpOption<LicenseRules.DesktopRule>.Some(generated[0]);
            }
            // Reduce folds left to right: for rules r1, r2, r3 it computes better(better(r1, r2),
            // r3).
            return FSharpOption<LicenseRules.DesktopRule>.Some(ArrayModule.Reduce(DesktopRuleReducer.Instance, generated));
        }

        /// <summary>
        /// Ranks two command-line rules by their restriction: an expiration-date restriction wins
        /// over a max-version one, two max-version restrictions keep the higher version and two
        /// expiration dates keep the later date. Ties keep a in both same-kind cases. The casts
        /// expect only these two restriction cases, so any other case would throw
        /// InvalidCastException.
        /// </summary>
        internal static LicenseRules.CommandLineWorkerRule ChooseBetterCommandLineRule(LicenseRules.CommandLineWorkerRule a, LicenseRules.CommandLineWorkerRule b)
        {
            var generated = a.restriction;
            var generated1 = b.restriction;
            if (generated is CommandLineWorkerRestriction.MaxVersion)
            {
                var maxVersion = (CommandLineWorkerRestriction.MaxVersion)generated;
                if (generated1 is CommandLineWorkerRestriction.ExpirtationDate)
                {
                    // Mixed kinds: b carries the expiration date, so it wins over a's version
                    // limit.
                    return b;
                }
                var otherMaxVersion = (CommandLineWorkerRestriction.MaxVersion)generated1;
                var maxVersion1 = otherMaxVersion.item;
                var maxVersion2 = maxVersion.item;
                // Example: a limited to 2.0 and b to 3.1 returns b; both at 2.0 returns a.
                return LanguagePrimitives.HashCompare.GenericGreaterOrEqualIntrinsic<Version>(maxVersion2, maxVersion1) ? a : b;
            }
            var expirtationDate = (CommandLineWorkerRestriction.ExpirtationDate)generated;
            if (generated1 is CommandLineWorkerRestriction.MaxVersion)
            {
                // Mixed kinds in the other order: a carries the expiration date, so a wins.
                return a;
            }
            var expirtationDate1 = (CommandLineWorkerRestriction.ExpirtationDate)generated1;
            var item = expirtationDate1.item;
            var item1 = expirtationDate.item;
            return DateTime.Compare(item1, item) < 0 ? b : a;
        }

        /// <summary>
        /// Same filter, empty-check and reduce steps as ChooseDesktopRule, for command-line worker
        /// rules. The account hashes are handed to the filter separately for the dge account check
        /// and also inside the tuple used for validation.
        /// </summary>
        internal static FSharpOption<LicenseRules.CommandLineWorkerRule> ChooseCommandLineRule(bool a, CommandLineAccountHashes b, Version c, LicenseRules.CommandLineWorkerRule[] d)
        {
            var envInfo = new Tuple<CommandLineAccountHashes, Version>(b, c);
            var generated = ArrayModule.Filter(
                new CommandLineRuleFilter(a, b, envInfo), d);
            if (generated != null && generated.Length == 0)
            {
                return null;
            }
            if (generated != null && generated.Length == 1)
            {
                return FSharpOption<LicenseRules.CommandLineWorkerRule>.Some(generated[0]);
            }
            return FSharpOption<LicenseRules.CommandLineWorkerRule>.Some(ArrayModule.Reduce(
                CommandLineRuleReducer.Instance, generated));
        }

        /// <summary>
        /// Ranks two server rules by the state GetServerRuleState gives each of them. Tag 1 is a
        /// rule that has not expired and passes dhw; tags 0 and 2 are expired rules; tag 3 is a
        /// rule that has not expired but fails dhw. Two tag-1 rules keep the larger MemoryLimit,
        /// two expired rules keep the later expiration date, and a tag-1 rule wins over an expired
        /// one. Any tag-3 rule ends in systemfail. Ties keep b.
        /// </summary>
        internal static T ChooseBetterServerRule<T>(Tuple<ServerAccountHashes, FSharpResult<decimal, Exception>> a, T b, T c, Unit d) where T : LicenseRules.ServerLicenseRule
        {
            var firstState = LicenseRulesChooser.GetServerRuleState(a, b);
            switch (firstState.Tag)
            {
                case 1:
                    {
                        var secondState = LicenseRulesChooser.GetServerRuleState(a, c);
                        switch (secondState.Tag)
                        {
                            case 1:
                                return b.MemoryLimit >= c.MemoryLimit ? b : c;
                            case 3:
                                return Helper.systemfail<T>("Impossible");
                            default:
                                return b;
                        }
                    }
                case 3:
                    {
                        // The state of c is still computed, which also runs c.dhw, before the
                        // failure is raised.
                        LicenseRulesChooser.GetServerRuleState(a, c);
                        return Helper.systemfail<T>("Impossible");
                    }
                default:
                    {
                        var secondState = LicenseRulesChooser.GetServerRuleState(a, c);
                        switch (secondState.Tag)
                        {
                            case 1:
                                return c;
                            case 3:
                                return Helper.systemfail<T>("Impossible");
                            default:
                                // Both rules are expired here: for b expiring on the 1st and c on
                                // the 10th, c is returned.
                                return DateTime.Compare(b.expirationDate, c.expirationDate) < 0 ? c : b;
                        }
                    }
            }
        }

        /// <summary>
        /// Classifies a server rule by two tests, expiry and dhw against the environment tuple.
        /// Expired with dhw false gives Choice1Of4 (tag 0), not expired with dhw true gives
        /// Choice2Of4 (tag 1), expired with dhw true gives Choice3Of4 (tag 2), and not expired with
        /// dhw false gives Choice4Of4 (tag 3).
        /// </summary>
        internal static FSharpChoice<Unit, Unit, Unit, Unit> GetServerRuleState(Tuple<ServerAccountHashes, FSharpResult<decimal, Exception>> a, LicenseRules.ServerLicenseRule b)
        {
            var expirationDate = b.expirationDate;
            // Expiry is compared with today's date at midnight, so a rule whose expirationDate is
            // today counts as not expired; only dates before today count as expired.
            var flag = DateTime.Compare(expirationDate, DateTime.Now.Date) < 0;
            var flag1 = b.dhw(a);
            if (flag)
            {
                if (!flag1)
                {
                    return FSharpChoice<Unit, Unit, Unit, Unit>.NewChoice1Of4(null);
                }
                else
                {
                    return FSharpChoice<Unit, Unit, Unit, Unit>.NewChoice3Of4(null);
                }
            }
            else if (!flag1)
            {
                return FSharpChoice<Unit, Unit, Unit, Unit>.NewChoice4Of4(null);
            }
            else
            {
                return FSharpChoice<Unit, Unit, Unit, Unit>.NewChoice2Of4(null);
            }
        }

        /// <summary>
        /// Chooses the best server rule with the same filter-then-reduce steps as the other
        /// choosers. The reducer captures the flag, the account hashes and the memory result so
        /// each pairwise comparison sees the same environment.
        /// </summary>
        internal static FSharpOption<LicenseRules.ServerLicenseRule> ChooseServerRule(bool a, ServerAccountHashes b, FSharpResult<decimal, Exception> c, LicenseRules.ServerLicenseRule[] d)
        {
            var envInfo = new Tuple<ServerAccountHashes, FSharpResult<decimal, Exception>>(b, c);
            var generated = ArrayModule.Filter(
                new ServerRuleFilter(a, b, envInfo), d);
            if (generated == null)
            {
                return FSharpOption<LicenseRules.ServerLicenseRule>.Some(
                    ArrayModule.Reduce(new ServerRuleReducer(a, b, c), generated));
            }
            else
            {
                // With no survivors the result is None; a single survivor is returned without
                // running the reducer.
                if (generated.Length == 0)
                {
                    return null;
                }
                if (generated != null)
                {
                    if (generated.Length == 1)
                    {
                        return FSharpOption<LicenseRules.ServerLicenseRule>.Some(generated[0]);
                    }
                }
                return FSharpOption<LicenseRules.ServerLicenseRule>.Some(
                    ArrayModule.Reduce(new ServerRuleReducer(a, b, c), generated));
            }
        }

        /// <summary>
        /// Entry point: the environment case decides which rule array of c is searched (dgo for
        /// command line, dgp for server, dgn for desktop). The chosen rule is widened to
        /// LicenseRule through OptionModule.Map, which leaves None unchanged.
        /// </summary>
        internal static FSharpOption<LicenseRules.LicenseRule> ChooseRule(bool a, EnvironmentInfoInternal b, LicenseRules.awq c)
        {
            var generated = b;
            if (generated is EnvironmentInfoInternal.CommandLine)
            {
                var commandLine = (EnvironmentInfoInternal.CommandLine)generated;
                var item = commandLine.item;
                return OptionModule.Map(CommandLineRuleUpcast.Instance, LicenseRulesChooser.ChooseCommandLineRule(a, item.Item1, item.Item2, c.dgo));
            }
            if (generated is EnvironmentInfoInternal.Server)
            {
                var server = (EnvironmentInfoInternal.Server)generated;
                var item1 = server.item;
                return OptionModule.Map(ServerRuleUpcast.Instance, ChooseServerRule(a, item1.Item1, item1.Item2, c.dgp));
            }
            // Anything that is neither CommandLine nor Server is cast to Desktop, so an unexpected
            // case would throw InvalidCastException here.
            var desktop = (EnvironmentInfoInternal.Desktop)b;
            var item2 = desktop.item;
            return OptionModule.Map(DesktopRuleUpcast.Instance, ChooseDesktopRule(a, item2.Item1, item2.Item2, c.dgn));
        }

        /// <summary>
        /// Stateless two-argument closure handed to ArrayModule.Reduce; the shared Instance avoids
        /// creating one per call.
        /// </summary>
        [Serializable]
        internal sealed class CommandLineRuleReducer : OptimizedClosures.FSharpFunc<LicenseRules.CommandLineWorkerRule, LicenseRules.CommandLineWorkerRule, LicenseRules.CommandLineWorkerRule>
        {
            internal static readonly CommandLineRuleReducer Instance = new CommandLineRuleReducer();

            internal CommandLineRuleReducer()
            {
            }

            public override LicenseRules.CommandLineWorkerRule Invoke(LicenseRules.CommandLineWorkerRule a, LicenseRules.CommandLineWorkerRule b)
            {
                return LicenseRulesChooser.ChooseBetterCommandLineRule(a, b);
            }
        }

        [Serializable]
        internal sealed class DesktopRuleReducer : OptimizedClosures.FSharpFunc<LicenseRules.DesktopRule, LicenseRules.DesktopRule, LicenseRules.DesktopRule>
        {
            internal static readonly DesktopRuleReducer Instance = new DesktopRuleReducer();

            internal DesktopRuleReducer()
            {
            }

            public override LicenseRules.DesktopRule Invoke(LicenseRules.DesktopRule a, LicenseRules.DesktopRule b)
            {
                return LicenseRulesChooser.ChooseBetterDesktopRule(a, b);
            }
        }

        /// <summary>
        /// Reducer for server rules; unlike the other reducers it carries environment state, passed
        /// on unchanged to dii for every pair.
        /// </summary>
        [Serializable]
        internal sealed class ServerRuleReducer : OptimizedClosures.FSharpFunc<LicenseRules.ServerLicenseRule, LicenseRules.ServerLicenseRule, LicenseRules.ServerLicenseRule>
        {
            public bool isValid;

            public ServerAccountHashes accountHashes;

            public FSharpResult<decimal, Exception> memoryResult;

            internal ServerRuleReducer(bool a, ServerAccountHashes b, FSharpResult<decimal, Exception> c)
            {
                isValid = a;
                accountHashes = b;
                memoryResult = c;
            }

            public override LicenseRules.ServerLicenseRule Invoke(LicenseRules.ServerLicenseRule a, LicenseRules.ServerLicenseRule b)
            {
                return LicenseRulesChooser.dii(isValid, accountHashes, memoryResult, a, b);
            }
        }

        /// <summary>
        /// Keeps a server rule only when dhy accepts the account hashes and its validation outcome
        /// matches isValid. Validate is called on the rule cast to ServerRule, so a rule of another
        /// ServerLicenseRule subtype that passes dhy would throw InvalidCastException.
        /// </summary>
        [Serializable]
        internal sealed class ServerRuleFilter : FSharpFunc<LicenseRules.ServerLicenseRule, bool>
        {
            public bool isValid;

            public ServerAccountHashes accountHashes;

            public Tuple<ServerAccountHashes, FSharpResult<decimal, Exception>> envInfo;

            internal ServerRuleFilter(bool a, ServerAccountHashes b, Tuple<ServerAccountHashes, FSharpResult<decimal, Exception>> c)
            {
                isValid = a;
                accountHashes = b;
                envInfo = c;
            }

            public override bool Invoke(LicenseRules.ServerLicenseRule a)
            {
                if (a.dhy(accountHashes))
                {
                    // Comparing the validation result with null tests for None, so the expression
                    // is true exactly when the rule has no validation error; it is then compared
                    // with isValid.
                    return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<FSharpOption<LicenseRules.RuleValidationError>>(((LicenseRules.ServerRule)a).Validate(envInfo), null) == isValid;
                }
                return false;
            }
        }

        /// <summary>
        /// Desktop filter: IsAccountMatches must pass, then "Validate returned None" must equal
        /// isValid; a rule whose account does not match is always dropped.
        /// </summary>
        [Serializable]
        internal sealed class DesktopRuleFilter : FSharpFunc<LicenseRules.DesktopRule, bool>
        {
            public bool isValid;

            public Tuple<DesktopAccountHashes, Version> envInfo;

            internal DesktopRuleFilter(bool a, Tuple<DesktopAccountHashes, Version> b)
            {
                isValid = a;
                envInfo = b;
            }

            public override bool Invoke(LicenseRules.DesktopRule a)
            {
                if (a.IsAccountMatches(envInfo))
                {
                    return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<FSharpOption<LicenseRules.RuleValidationError>>(a.Validate(envInfo), null) == isValid;
                }
                return false;
            }
        }

        /// <summary>
        /// Command-line filter: dge checks the account hashes, and gem with the environment tuple
        /// gives the validation result that must agree with isValid.
        /// </summary>
        [Serializable]
        internal sealed class CommandLineRuleFilter : FSharpFunc<LicenseRules.CommandLineWorkerRule, bool>
        {
            public bool isValid;

            public CommandLineAccountHashes accountHashes;

            public Tuple<CommandLineAccountHashes, Version> envInfo;

            internal CommandLineRuleFilter(bool a, CommandLineAccountHashes b, Tuple<CommandLineAccountHashes, Version> c)
            {
                isValid = a;
                accountHashes = b;
                envInfo = c;
            }

            public override bool Invoke(LicenseRules.CommandLineWorkerRule a)
            {
                if (a.dge(accountHashes))
                {
                    return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<FSharpOption<LicenseRules.RuleValidationError>>(a.gem(envInfo), null) == isValid;
                }
                return false;
            }
        }

        /// <summary>
        /// Identity closures such as this one only change the static type to LicenseRule, so
        /// ChooseRule can return one option type for all three environments.
        /// </summary>
        [Serializable]
        internal sealed class DesktopRuleUpcast : FSharpFunc<LicenseRules.DesktopRule, LicenseRules.LicenseRule>
        {
            internal static readonly DesktopRuleUpcast Instance = new DesktopRuleUpcast();

            internal DesktopRuleUpcast()
            {
            }

            public override LicenseRules.LicenseRule Invoke(LicenseRules.DesktopRule a)
            {
                return a;
            }
        }

        [Serializable]
        internal sealed class CommandLineRuleUpcast : FSharpFunc<LicenseRules.CommandLineWorkerRule, LicenseRules.LicenseRule>
        {
            internal static readonly CommandLineRuleUpcast Instance = new CommandLineRuleUpcast();

            internal CommandLineRuleUpcast()
            {
            }

            public override LicenseRules.LicenseRule Invoke(LicenseRules.CommandLineWorkerRule a)
            {
                return a;
            }
        }

        [Serializable]
        internal sealed class ServerRuleUpcast : FSharpFunc<LicenseRules.ServerLicenseRule, LicenseRules.LicenseRule>
        {
            internal static readonly ServerRuleUpcast Instance = new ServerRuleUpcast();

            internal ServerRuleUpcast()
            {
            }

            public override LicenseRules.LicenseRule Invoke(LicenseRules.ServerLicenseRule a)
            {
                return a;
            }
        }
    }
}
