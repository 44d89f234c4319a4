/*
 * Supplies small helper objects that an engine calls through F# interfaces. License providers each
 * return an already completed task that carries a license source. F# function objects act as
 * filters, selectors and wrappers over model objects, parameters and curried string functions.
 * Thread-pool callbacks hand a task to a scheduler. A second namespace holds a license key's rule
 * set, demo flag and customer info, picks the license rule that matches an environment, and turns
 * that rule into a validation result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Engine;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts.LicensingTypes;

namespace Support {
    /// <summary>
    /// Every provider finishes at once through Task.FromResult and ignores its cancellation token,
    /// so awaiting one continues synchronously.
    /// </summary>
    internal static class LicenseProviders {
        internal sealed class NoLicenseProvider : ILicenseProvider {
            public Task<LicenseSource> ObtainLicenseSourceAsync(CancellationToken cancellationToken) {
                return Task.FromResult<LicenseSource>(LicenseSource.NoLicense);
            }
        }

        internal sealed class KeyFileLicenseProvider : ILicenseProvider {
            /// <summary>
            /// The file is loaded on each call and not at construction, so this field must be
            /// assigned before the first call.
            /// </summary>
            public string keyFilePath;

            public Task<LicenseSource> ObtainLicenseSourceAsync(CancellationToken cancellationToken) {
                return Task.FromResult<LicenseSource>(LicenseSource.NewKeyFile(LicensingUtil.LoadLicenseFromFile(keyFilePath)));
            }
        }

        internal sealed class KeyContentLicenseProvider : ILicenseProvider {
            public string keyFileContent;

            public Task<LicenseSource> ObtainLicenseSourceAsync(CancellationToken cancellationToken) {
                // Wraps raw key text as key data, paired with the string from hl.cep in the first
                // tuple slot. This gives the same key-file source shape as the file-based provider
                // without reading from disk.
                return Task.FromResult<LicenseSource>(LicenseSource.NewKeyFile(new ValueTuple<string, KeyFileResult>(hl.cep(1484044057), KeyFileResult.NewKeyData(keyFileContent))));
            }
        }

        internal sealed class TokenLicenseProvider : ILicenseProvider {
            public Task<LicenseSource> ObtainLicenseSourceAsync(CancellationToken cancellationToken) {
                // Makes no request of any kind and always reports a token failure of
                // ServerLinkError, so this provider never yields a token.
                return Task.FromResult<LicenseSource>(LicenseSource.NewToken(TokenResult.NewTokenError(TokenRetrievalError.ServerLinkError)));
            }
        }
    }

    internal static class ModelFunctions {
        /// <summary>
        /// Works as a chooser: a Table instance becomes Some and anything else, including null,
        /// becomes None, which F# represents as null.
        /// </summary>
        internal sealed class TableFilter : FSharpFunc<ModelObject, FSharpOption<Table>> {
            public override FSharpOption<Table> Invoke(ModelObject modelObject) {
                Table table = modelObject as Table;
                if (table != null) {
                    return FSharpOption<Table>.Some(table);
                }
                return null;
            }
        }

        /// <summary>
        /// Wraps a curried two-argument string function. Applying the first argument returns the
        /// inner wrapper, and applying the second returns what the wrapped function returns, so f
        /// "a" "b" gives the same result wrapped or not.
        /// </summary>
        internal sealed class StringFunctionChainOuter : FSharpFunc<string, FSharpFunc<string, string>> {
            public FSharpFunc<string, FSharpFunc<string, string>> firstStage;

            internal StringFunctionChainOuter(FSharpFunc<string, FSharpFunc<string, string>> firstStage) {
                this.firstStage = firstStage;
            }

            public override FSharpFunc<string, string> Invoke(string value) {
                FSharpFunc<string, string> secondStage = firstStage.Invoke(value);
                return new StringFunctionChainInner(secondStage);
            }
        }

        internal sealed class StringFunctionChainInner : FSharpFunc<string, string> {
            public FSharpFunc<string, string> secondStage;

            internal StringFunctionChainInner(FSharpFunc<string, string> secondStage) {
                this.secondStage = secondStage;
            }

            public override string Invoke(string value) {
                return secondStage.Invoke(value);
            }
        }

        /// <summary>
        /// Same two-stage forwarding as StringFunctionChainOuter, paired with its own inner wrapper
        /// type.
        /// </summary>
        internal sealed class StringFunctionChainOuterAlt : FSharpFunc<string, FSharpFunc<string, string>> {
            public FSharpFunc<string, FSharpFunc<string, string>> firstStage;

            internal StringFunctionChainOuterAlt(FSharpFunc<string, FSharpFunc<string, string>> firstStage) {
                this.firstStage = firstStage;
            }

            public override FSharpFunc<string, string> Invoke(string value) {
                FSharpFunc<string, string> secondStage = firstStage.Invoke(value);
                return new StringFunctionChainInnerAlt(secondStage);
            }
        }

        internal sealed class StringFunctionChainInnerAlt : FSharpFunc<string, string> {
            public FSharpFunc<string, string> secondStage;

            internal StringFunctionChainInnerAlt(FSharpFunc<string, string> secondStage) {
                this.secondStage = secondStage;
            }

            public override string Invoke(string value) {
                return secondStage.Invoke(value);
            }
        }

        /// <summary>
        /// Keeps only parameters that are not calculated and whose name is absent from the override
        /// set. Calculated parameters are dropped whatever the set holds. For example, a
        /// non-calculated "Width" passes only while "Width" is not in overridenParameterNamesSet.
        /// </summary>
        internal sealed class UncalculatedParameterFilter : FSharpFunc<ParameterBase, bool> {
            public FSharpSet<string> overridenParameterNamesSet;

            internal UncalculatedParameterFilter(FSharpSet<string> overridenParameterNamesSet) {
                this.overridenParameterNamesSet = overridenParameterNamesSet;
            }

            public override bool Invoke(ParameterBase parameter) {
                if (!parameter.IsCalculated) {
                    return !SetModule.Contains<string>(parameter.Name, overridenParameterNamesSet);
                }
                return false;
            }
        }

        internal sealed class ActionsCaster : FSharpFunc<ModelObject, IEnumerable<ActionBase>> {
            public override IEnumerable<ActionBase> Invoke(ModelObject modelObject) {
                // The cast is lazy, so an element that is not an ActionBase throws
                // InvalidCastException only when the sequence is enumerated, not here.
                return SeqModule.Cast<ActionBase>((IEnumerable)modelObject.Actions);
            }
        }

        /// <summary>
        /// string.Equals(string, string) is ordinal and case-sensitive, and two null names count as
        /// equal.
        /// </summary>
        internal sealed class ParameterNameMatcher : FSharpFunc<ParameterBase, bool> {
            public string name;

            internal ParameterNameMatcher(string name) {
                this.name = name;
            }

            public override bool Invoke(ParameterBase parameter) {
                return string.Equals(parameter.Name, name);
            }
        }

        /// <summary>
        /// Behaves exactly like ParameterNameMatcher.
        /// </summary>
        internal sealed class ParameterNameEqualityMatcher : FSharpFunc<ParameterBase, bool> {
            public string name;

            internal ParameterNameEqualityMatcher(string name) {
                this.name = name;
            }

            public override bool Invoke(ParameterBase parameter) {
                return string.Equals(parameter.Name, name);
            }
        }

        /// <summary>
        /// Projection used to turn a parameter sequence into its names.
        /// </summary>
        internal sealed class ParameterNameSelector : FSharpFunc<ParameterBase, string> {
            public override string Invoke(ParameterBase parameter) {
                return parameter.Name;
            }
        }
    }

    internal static class ThreadPoolSchedulerHelpers {
        /// <summary>
        /// Holds an F# reference cell rather than the scheduler itself, so the callback reads
        /// self.contents when it runs. CheckThis rejects the call if the cell is still unset.
        /// </summary>
        internal sealed class SchedulerContinuation {
            public FSharpRef<SeparateThreadPoolTaskScheduler> self;

            public SchedulerContinuation(FSharpRef<SeparateThreadPoolTaskScheduler> self) {
                this.self = self;
            }

            /// <summary>
            /// Takes the task as an untyped state object, as thread-pool callbacks do, and casts it
            /// back. A state that is not a Task throws InvalidCastException.
            /// </summary>
            internal void ExecuteTaskCallback(object state) {
                Task task = (Task)state;
                LanguagePrimitives.IntrinsicFunctions.CheckThis<SeparateThreadPoolTaskScheduler>(self.contents).ebv(task);
            }
        }

        internal sealed class SchedulerTaskRunner {
            public SeparateThreadPoolTaskScheduler @this;

            public SchedulerTaskRunner(SeparateThreadPoolTaskScheduler scheduler) {
                this.@this = scheduler;
            }

            /// <summary>
            /// Returns null because that is how F# unit is represented, which lets this method
            /// stand where a function returning Unit is expected.
            /// </summary>
            internal Unit RunTaskAndReturnUnit(Task task) {
                this.@this.ebv(task);
                return null;
            }
        }
    }
}
namespace Morph.Engine.Licensing.LicenseKey {
    internal static class LicenseKey {
        /// <summary>
        /// The three getters return these fields unchanged; nothing in this class modifies them
        /// after they are set.
        /// </summary>
        internal sealed class LicenseKeyRules {
            internal LicenseRules.LicenseRuleSet rules;
            internal bool isDemoLicense;
            internal CustomerInfo customerInfo;

            internal CustomerInfo GetCustomerInfo() {
                return customerInfo;
            }

            internal LicenseRules.LicenseRuleSet GetRules() {
                return rules;
            }

            internal bool IsDemo() {
                return isDemoLicense;
            }

            /// <summary>
            /// Dispatches on the environment case. CommandLine and Server are tested with as, and
            /// any other case is cast to Desktop, so an unexpected case throws
            /// InvalidCastException. Each branch passes the flag, the case payload and one rule
            /// collection from rules to a lookup. Map then upcasts a found rule to LicenseRule, and
            /// None stays None.
            /// </summary>
            internal FSharpOption<LicenseRules.LicenseRule> SelectLicenseRule(bool isCommandLine, EnvironmentInfoInternal environment) {
                EnvironmentInfoInternal.CommandLine commandLine = environment as EnvironmentInfoInternal.CommandLine;
                if (commandLine != null) {
                    return OptionModule.Map<LicenseRules.CommandLineWorkerRule, LicenseRules.LicenseRule>(new CommandLineWorkerRuleIdentity(), LicenseRules.CommandLineWorkerRule.cto(isCommandLine, commandLine.Item, rules.cty));
                }
                EnvironmentInfoInternal.Server server = environment as EnvironmentInfoInternal.Server;
                if (server != null) {
                    return OptionModule.Map<LicenseRules.ServerRule, LicenseRules.LicenseRule>(new ServerRuleIdentity(), LicenseRules.ServerRule.cuu(isCommandLine, server.Item, rules.ctz));
                }
                EnvironmentInfoInternal.Desktop desktop = (EnvironmentInfoInternal.Desktop)environment;
                return OptionModule.Map<LicenseRules.DesktopRule, LicenseRules.LicenseRule>(new DesktopRuleIdentity(), LicenseRules.DesktopRule.ctq(isCommandLine, desktop.Item, rules.ctx));
            }

            /// <summary>
            /// Differs from FindLicenseRuleStrict only in passing true as the command-line flag.
            /// </summary>
            internal FSharpOption<LicenseRules.LicenseRule> FindLicenseRule(EnvironmentInfoInternal environment) {
                return SelectLicenseRule(true, environment);
            }

            internal FSharpOption<LicenseRules.LicenseRule> FindLicenseRuleStrict(EnvironmentInfoInternal environment) {
                return SelectLicenseRule(false, environment);
            }

            /// <summary>
            /// Maps the rule found with the flag false to a result. No rule gives elx. Enterprise,
            /// teams and professional rules give elz, as do command-line rules without a version
            /// cap. A command-line MaxVersion and a PlusRule give cuk with a value. Every other
            /// rule type reaches the exception.
            /// </summary>
            internal LicenseRules.RuleValidationError ValidateLicenseRule(EnvironmentInfoInternal environment) {
                FSharpOption<LicenseRules.LicenseRule> found = SelectLicenseRule(false, environment);
                if (found == null) {
                    return LicenseRules.RuleValidationError.elx;
                }
                LicenseRules.LicenseRule rule = found.Value;
                if (rule is LicenseRules.ServerEnterpriseRule) {
                    return LicenseRules.RuleValidationError.elz;
                }
                if (rule is LicenseRules.ServerForTeamsRule) {
                    return LicenseRules.RuleValidationError.elz;
                }
                LicenseRules.CommandLineWorkerRule commandLineRule = rule as LicenseRules.CommandLineWorkerRule;
                if (commandLineRule != null) {
                    // Only a MaxVersion restriction carries a value; any other restriction falls
                    // through to elz.
                    CommandLineWorkerRestriction.MaxVersion maxVersion = commandLineRule.restriction as CommandLineWorkerRestriction.MaxVersion;
                    if (maxVersion != null) {
                        return LicenseRules.RuleValidationError.cuk(maxVersion.Item);
                    }
                    return LicenseRules.RuleValidationError.elz;
                }
                if (rule is LicenseRules.ProfessionalRule) {
                    return LicenseRules.RuleValidationError.elz;
                }
                LicenseRules.PlusRule plusRule = rule as LicenseRules.PlusRule;
                if (plusRule != null) {
                    return LicenseRules.RuleValidationError.cuk(plusRule.fhm());
                }
                // Reached only by a rule type that none of the checks above matches.
                throw new Exception(hl.cep(1484058769));
            }
        }

        /// <summary>
        /// These three identity functions only upcast one rule type to LicenseRule, so that
        /// OptionModule.Map can return a common option type.
        /// </summary>
        internal sealed class DesktopRuleIdentity : FSharpFunc<LicenseRules.DesktopRule, LicenseRules.LicenseRule> {
            public override LicenseRules.LicenseRule Invoke(LicenseRules.DesktopRule rule) {
                return rule;
            }
        }

        internal sealed class CommandLineWorkerRuleIdentity : FSharpFunc<LicenseRules.CommandLineWorkerRule, LicenseRules.LicenseRule> {
            public override LicenseRules.LicenseRule Invoke(LicenseRules.CommandLineWorkerRule rule) {
                return rule;
            }
        }

        internal sealed class ServerRuleIdentity : FSharpFunc<LicenseRules.ServerRule, LicenseRules.LicenseRule> {
            public override LicenseRules.LicenseRule Invoke(LicenseRules.ServerRule rule) {
                return rule;
            }
        }
    }
}
