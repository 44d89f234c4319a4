/*
 * Provides structural hash codes and equality for several F# record and union types in the
 * web-task model. It also supplies small reusable F# function objects that project, filter and
 * convert web tasks, parameter bindings and job parameters, plus static constructors that seed
 * fail-safe configuration defaults. Each hash method starts from a seed (0, or the number of the
 * union case) and folds in one field at a time with the same shift-and-add step, so the result
 * depends on field order. Each equality method compares fields in a fixed order and stops at the
 * first mismatch. Function objects without state are built once in a static constructor and shared
 * through Instance, while the filters capture the value they compare against.
 */
namespace App.Connectors {
    /// <summary>
    /// Hashing for the create and update web-space records, and equality for the update record. In
    /// each method every field passes through the same combining step, so changing the field order
    /// changes every hash produced.
    /// </summary>
    internal static class GatewayWebSpaceComparers {
        /// <summary>
        /// Folds gmn, gmm, gml, gmk, gmj and gmi in that order into a running int that starts at 0.
        /// Fields with their own GetHashCode(comp) pass the comparer down, strings use
        /// String.GetHashCode, and gmk goes through F#'s generic hash with the comparer.
        /// </summary>
        internal static int GetCreateGatewayWebSpaceHashCode(System.Collections.IEqualityComparer comp, Morph.Server.FSLogic.Models.WebTasks.CreateGatewayWebSpace @this, Microsoft.FSharp.Core.Unit unitVar) {
            int num = 0;
            // With num at 0, both shifted terms are 0, so after this step num is just the constant
            // plus gmn's hash. Each later step feeds the running value back through (num << 6) +
            // (num >> 2), so every earlier field affects the final result.
            num = -1640531527 + (@this.gmn.GetHashCode(comp) + (unchecked((int)(num << 6)) + ((int)(num >> 2))));
            int num2 = -1640531527;
            // A null string contributes 0 instead of throwing, so a null gmm and a string whose
            // hash happens to be 0 add the same amount at this position.
            string text = @this.gmm;
            int num3;
            if ((text == null))
            {
                num3 = 0;
            }
            else
            {
                num3 = text.GetHashCode();
            }
            // The constant is held in num2 while the string hash is chosen, but the combining step
            // is the same one applied to every other field.
            num = num2 + (num3 + (unchecked((int)(num << 6)) + ((int)(num >> 2))));
            num = -1640531527 + (@this.gml.GetHashCode(comp) + (unchecked((int)(num << 6)) + ((int)(num >> 2))));
            // gmk is hashed through F#'s generic hash with the supplied comparer, not through a
            // direct GetHashCode call on the field.
            num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.gmk) + (unchecked((int)(num << 6)) + ((int)(num >> 2))));
            int num4 = -1640531527;
            // gmj and gmi follow the same null-to-0 rule as gmm, so the last two steps can add
            // only the mixed running value when both strings are null.
            string text2 = @this.gmj;
            int num5;
            if ((text2 == null))
            {
                num5 = 0;
            }
            else
            {
                num5 = text2.GetHashCode();
            }
            num = num4 + (num5 + (unchecked((int)(num << 6)) + ((int)(num >> 2))));
            int num6 = -1640531527;
            string text3 = @this.gmi;
            int num7;
            if ((text3 == null))
            {
                num7 = 0;
            }
            else
            {
                num7 = text3.GetHashCode();
            }
            num = num6 + (num7 + (unchecked((int)(num << 6)) + ((int)(num >> 2))));
            return num;
        }

        /// <summary>
        /// Hashes the same seven fields that UpdateGatewayWebSpaceEquals compares, but in the
        /// reverse order: gmv first, gmp last. The three typed fields gmv, gmu and gmt use their
        /// own GetHashCode(comp), strings gmr and gmq map null to 0, and gms and gmp go through
        /// F#'s generic hash.
        /// </summary>
        internal static int GetUpdateGatewayWebSpaceHashCode(System.Collections.IEqualityComparer comp, Morph.Server.FSLogic.Models.WebTasks.UpdateGatewayWebSpace @this, Microsoft.FSharp.Core.Unit unitVar) {
            int num = 0;
            num = -1640531527 + (@this.gmv.GetHashCode(comp) + (unchecked((int)(num << 6)) + ((int)(num >> 2))));
            num = -1640531527 + (@this.gmu.GetHashCode(comp) + (unchecked((int)(num << 6)) + ((int)(num >> 2))));
            num = -1640531527 + (@this.gmt.GetHashCode(comp) + (unchecked((int)(num << 6)) + ((int)(num >> 2))));
            // gms is hashed generically with comp, matching the generic equality check that
            // UpdateGatewayWebSpaceEquals applies to it.
            num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.gms) + (unchecked((int)(num << 6)) + ((int)(num >> 2))));
            int num2 = -1640531527;
            string text = @this.gmr;
            int num3;
            if ((text == null))
            {
                num3 = 0;
            }
            else
            {
                num3 = text.GetHashCode();
            }
            num = num2 + (num3 + (unchecked((int)(num << 6)) + ((int)(num >> 2))));
            int num4 = -1640531527;
            string text2 = @this.gmq;
            int num5;
            if ((text2 == null))
            {
                num5 = 0;
            }
            else
            {
                num5 = text2.GetHashCode();
            }
            num = num4 + (num5 + (unchecked((int)(num << 6)) + ((int)(num >> 2))));
            // gmp is the last field folded in here and the first field compared in the equality
            // method.
            num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.gmp) + (unchecked((int)(num << 6)) + ((int)(num >> 2))));
            return num;
        }

        /// <summary>
        /// Returns false for a null obj. Otherwise it compares gmp, gmq, gmr, gms, gmt, gmu and gmv
        /// in that order and returns false at the first mismatch. When all six earlier fields
        /// match, it returns the result of comparing gmv.
        /// </summary>
        internal static bool UpdateGatewayWebSpaceEquals(Morph.Server.FSLogic.Models.WebTasks.UpdateGatewayWebSpace @this, Morph.Server.FSLogic.Models.WebTasks.UpdateGatewayWebSpace obj, System.Collections.IEqualityComparer comp, Microsoft.FSharp.Core.Unit unitVar) {
            if ((obj == null))
            {
                return false;
            }
            else
            {
                // gmp and gms use F#'s generic equality with the same comparer that the hash
                // method uses for them, so values that are equal here also hash alike.
                if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this.gmp, obj.gmp))
                {
                    // string.Equals(string, string) is an ordinal, case-sensitive comparison in
                    // which two nulls are equal. The comparer is not consulted for gmq or gmr.
                    if (string.Equals(@this.gmq, obj.gmq))
                    {
                        if (string.Equals(@this.gmr, obj.gmr))
                        {
                            if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this.gms, obj.gms))
                            {
                                Morph.Server.FSLogic.Models.WebTasks.GatewayWebSpaceAppearance left = @this.gmt;
                                Morph.Server.FSLogic.Models.WebTasks.GatewayWebSpaceAppearance right = obj.gmt;
                                // The appearance, domain-restriction and authentication fields
                                // compare themselves through Equals(other, comp), so their nested
                                // fields use the same comparer.
                                if (left.Equals(right, comp))
                                {
                                    Morph.Server.FSLogic.Models.WebTasks.WebSpaceDomainRestrictions left2 = @this.gmu;
                                    Morph.Server.FSLogic.Models.WebTasks.WebSpaceDomainRestrictions right2 = obj.gmu;
                                    if (left2.Equals(right2, comp))
                                    {
                                        Morph.Server.FSLogic.Models.WebTasks.WebSpaceAuthentication left3 = @this.gmv;
                                        Morph.Server.FSLogic.Models.WebTasks.WebSpaceAuthentication right3 = obj.gmv;
                                        return left3.Equals(right3, comp);
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
namespace App.Connectors {
    /// <summary>
    /// Equality and hashing for the ComposeParametersResult union. Throughout these methods
    /// ProjectPathNotSpecified is case 0, ComposedConfiguration is case 1 and ProjectError is case
    /// 2.
    /// </summary>
    internal static class ComposeParametersResultComparers {
        /// <summary>
        /// Seeds num with the case number before folding in fields, so different cases start from
        /// different values. For example, a ProjectPathNotSpecified and a ProjectError with the
        /// same two fallback values start from 0 and 2. ProjectError then folds in item1 as well.
        /// </summary>
        internal static int GetComposeParametersResultHashCode(System.Collections.IEqualityComparer comp, Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult @this, Microsoft.FSharp.Core.Unit unitVar) {
            if (@this is Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ComposedConfiguration)
            {
                var composed = (Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ComposedConfiguration)@this;
                int num = 1;
                // item2 is folded before item1, the reverse of the order used for comparison. Only
                // the order of hashing changes; the set of fields matches what equality checks.
                num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, composed.item2) + (unchecked((int)(num << 6)) + ((int)(num >> 2))));
                num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, composed.item1) + (unchecked((int)(num << 6)) + ((int)(num >> 2))));
                return num;
            }
            else if (@this is Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ProjectError)
            {
                var projectError = (Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ProjectError)@this;
                int num = 2;
                num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, projectError._fallbackParametersConfig) + (unchecked((int)(num << 6)) + ((int)(num >> 2))));
                num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, projectError._fallbackProject) + (unchecked((int)(num << 6)) + ((int)(num >> 2))));
                num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, projectError.item1) + (unchecked((int)(num << 6)) + ((int)(num >> 2))));
                return num;
            }
            else
            {
                // Any value that is neither ComposedConfiguration nor ProjectError is treated as
                // ProjectPathNotSpecified, which carries only the two fallback fields.
                var notSpecified = (Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ProjectPathNotSpecified)@this;
                int num = 0;
                num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, notSpecified._fallbackParametersConfig) + (unchecked((int)(num << 6)) + ((int)(num >> 2))));
                num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, notSpecified._fallbackProject) + (unchecked((int)(num << 6)) + ((int)(num >> 2))));
                return num;
            }
        }

        /// <summary>
        /// Compares two ComposeParametersResult values with the supplied comparer. They must have
        /// the same case number, and then every field of that case must match. A null obj gives
        /// false.
        /// </summary>
        internal static bool ComposeParametersResultEquals(Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult @this, Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult obj, System.Collections.IEqualityComparer comp, Microsoft.FSharp.Core.Unit unitVar) {
            // The case number is found by type tests: 2 for ProjectError, 1 for
            // ComposedConfiguration, and 0 for anything else.
            int num = (@this is Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ProjectError) ? 2 : ((@this is Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ComposedConfiguration) ? 1 : 0);
            // A type test on null is false, so a null obj also gets 0 here. That means a null obj
            // would match a ProjectPathNotSpecified @this on case number alone, and the null check
            // below is what rejects it.
            int num_1 = (obj is Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ProjectError) ? 2 : ((obj is Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ComposedConfiguration) ? 1 : 0);
            if (obj != null && num == num_1)
            {
                // Once the case numbers are equal, casting obj to the same case as @this cannot
                // fail.
                if (@this is Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ComposedConfiguration)
                {
                    var left = (Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ComposedConfiguration)@this;
                    var right = (Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ComposedConfiguration)obj;
                    if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, left.item1, right.item1))
                    {
                        return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, left.item2, right.item2);
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (@this is Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ProjectError)
                {
                    var left = (Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ProjectError)@this;
                    var right = (Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ProjectError)obj;
                    // ProjectError compares item1 first and then the two fallback fields, stopping
                    // at the first mismatch.
                    if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, left.item1, right.item1))
                    {
                        if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, left._fallbackProject, right._fallbackProject))
                        {
                            return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, left._fallbackParametersConfig, right._fallbackParametersConfig);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // ProjectPathNotSpecified has no item1, so only _fallbackProject and
                    // _fallbackParametersConfig are compared.
                    var left = (Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ProjectPathNotSpecified)@this;
                    var right = (Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ProjectPathNotSpecified)obj;
                    if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, left._fallbackProject, right._fallbackProject))
                    {
                        return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, left._fallbackParametersConfig, right._fallbackParametersConfig);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same case and field rules as ComposeParametersResultEquals, but it takes no comparer. It
        /// uses F#'s equivalence-relation generic equality, which treats NaN as equal to itself.
        /// Here null obj is rejected before any case numbers are computed.
        /// </summary>
        internal static bool ComposeParametersResultEqualsEr(Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult @this, Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult obj, Microsoft.FSharp.Core.Unit unitVar) {
            if ((obj == null))
            {
                return false;
            }
            else
            {
                int num = (@this is Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ProjectError) ? 2 : ((@this is Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ComposedConfiguration) ? 1 : 0);
                int num_1 = (obj is Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ProjectError) ? 2 : ((obj is Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ComposedConfiguration) ? 1 : 0);
                // Values of different cases are never equal, whatever their field contents.
                if (num == num_1)
                {
                    if (@this is Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ComposedConfiguration)
                    {
                        var left = (Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ComposedConfiguration)@this;
                        var right = (Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ComposedConfiguration)obj;
                        // Each field comparison goes through the equivalence-relation intrinsic,
                        // so nested floating-point NaN values still compare equal.
                        if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(left.item1, right.item1))
                        {
                            return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(left.item2, right.item2);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (@this is Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ProjectError)
                    {
                        var left = (Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ProjectError)@this;
                        var right = (Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ProjectError)obj;
                        if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(left.item1, right.item1))
                        {
                            if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(left._fallbackProject, right._fallbackProject))
                            {
                                return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(left._fallbackParametersConfig, right._fallbackParametersConfig);
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        var left = (Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ProjectPathNotSpecified)@this;
                        var right = (Morph.Server.FSLogic.Models.WebTasks.ComposeParametersResult.ProjectPathNotSpecified)obj;
                        if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(left._fallbackProject, right._fallbackProject))
                        {
                            return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(left._fallbackParametersConfig, right._fallbackParametersConfig);
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
namespace App.Connectors {
    /// <summary>
    /// Holds a shared F# function object that reads values from key/value pairs of web task
    /// executions.
    /// </summary>
    internal static class WebTaskExecutionFunctions {
        /// <summary>
        /// Projects a KeyValuePair of execution id and execution to the execution itself. It holds
        /// no state, so the single Instance can be reused wherever this projection is passed.
        /// </summary>
        [System.Serializable]
        internal sealed class ExecutionValueSelector : Microsoft.FSharp.Core.FSharpFunc<System.Collections.Generic.KeyValuePair<Morph.Server.FSLogic.Models.WebTaskExecutionId, Morph.Server.FSLogic.Models.WebHookGateway.WebTaskExecution>, Morph.Server.FSLogic.Models.WebHookGateway.WebTaskExecution> {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal ExecutionValueSelector()
            {
            }

            /// <summary>
            /// The key is discarded, so mapping a dictionary's pairs through this function yields
            /// only the executions.
            /// </summary>
            public override Morph.Server.FSLogic.Models.WebHookGateway.WebTaskExecution Invoke(System.Collections.Generic.KeyValuePair<Morph.Server.FSLogic.Models.WebTaskExecutionId, Morph.Server.FSLogic.Models.WebHookGateway.WebTaskExecution> x) => x.Value;

            internal static readonly WebTaskExecutionFunctions.ExecutionValueSelector Instance;

            /// <summary>
            /// Every use of the nested class reads Instance, so the static constructor runs before
            /// any Invoke and exactly one instance exists.
            /// </summary>
            static ExecutionValueSelector()
            {
                Instance = new WebTaskExecutionFunctions.ExecutionValueSelector();
            }
        }
    }
}
namespace App.Connectors {
    /// <summary>
    /// Predicate function objects over aggregated web tasks that capture the value to match or
    /// exclude.
    /// </summary>
    internal static class WebTaskFilters {
        /// <summary>
        /// Keeps aggregated web tasks whose webTask.ghl.gfe option holds a string equal to the
        /// captured path.
        /// </summary>
        [System.Serializable]
        internal sealed class ProjectPathFilter : Microsoft.FSharp.Core.FSharpFunc<Morph.Server.FSLogic.Models.WebHookGateway.WebTaskAggregated, bool> {
            /// <summary>
            /// No normalization happens in this class. The caller must pass a value in the same
            /// form as the stored gfe values, because the comparison is exact.
            /// </summary>
            public string normalizedProjectPath;

            [System.Diagnostics.DebuggerNonUserCode()]
            internal ProjectPathFilter(string normalizedProjectPath)
            {
                this.normalizedProjectPath = normalizedProjectPath;
            }

            /// <summary>
            /// A null gfe is F#'s representation of None, so tasks with no value there are rejected
            /// before any string comparison. The comparison is ordinal and case-sensitive.
            /// </summary>
            public override bool Invoke(Morph.Server.FSLogic.Models.WebHookGateway.WebTaskAggregated item) => ((item.webTask.ghl.gfe == null) ? false : string.Equals(item.webTask.ghl.gfe.Value, this.normalizedProjectPath));
        }

        /// <summary>
        /// Keeps every aggregated web task whose ghj id differs from the captured except id, so a
        /// filter with it drops the excluded task and passes all others through.
        /// </summary>
        [System.Serializable]
        internal sealed class ExceptWebTaskFilter : Microsoft.FSharp.Core.FSharpFunc<Morph.Server.FSLogic.Models.WebHookGateway.WebTaskAggregated, bool> {
            public Morph.Server.FSLogic.Models.WebTaskId except;

            [System.Diagnostics.DebuggerNonUserCode()]
            internal ExceptWebTaskFilter(Morph.Server.FSLogic.Models.WebTaskId except)
            {
                this.except = except;
            }

            public override bool Invoke(Morph.Server.FSLogic.Models.WebHookGateway.WebTaskAggregated x)
            {
                Morph.Server.FSLogic.Models.WebTaskId webTaskId = x.webTask.ghj;
                // The ids are compared with F#'s GenericEqualityComparer. Structurally equal
                // WebTaskId values are therefore excluded even when they are different instances.
                return !webTaskId.Equals(this.except, Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }
        }
    }
}
namespace App.Connectors {
    /// <summary>
    /// Hashing for the GatewayWebSyncError union, seeded with the Tag of each case (0 to 3).
    /// </summary>
    internal static class GatewayWebSyncErrorComparers {
        internal static int GetGatewayWebSyncErrorHashCode(System.Collections.IEqualityComparer comp, Morph.Server.FSLogic.Models.WebTasks.GatewayWebSyncError @this, Microsoft.FSharp.Core.Unit unitVar) {
            // Dispatch uses the union's Tag property. Each case casts to its own subtype and folds
            // in its fields after seeding num with that tag.
            switch (@this.Tag)
            {
                case 0:
                // A Tag outside 0 to 3 falls into the same branch as case 0 and is cast to
                // NotFound.
                default:
                    {
                        var notFound = (Morph.Server.FSLogic.Models.WebTasks.GatewayWebSyncError.NotFound)@this;
                        int num = 0;
                        // With seed 0, the shift terms are 0, so a NotFound hash is the constant
                        // plus the hash of its item.
                        num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, notFound.item) + (unchecked((int)(num << 6)) + ((int)(num >> 2))));
                        return num;
                    }
                case 1:
                    {
                        var validation = (Morph.Server.FSLogic.Models.WebTasks.GatewayWebSyncError.Validation)@this;
                        // Validation folds _errors generically and then _message as a string, so
                        // two Validation values with equal errors but different messages usually
                        // hash differently.
                        int num_1 = 1;
                        num_1 = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, validation._errors) + (unchecked((int)(num_1 << 6)) + ((int)(num_1 >> 2))));
                        int num2 = -1640531527;
                        // A null _message contributes 0, following the same rule as the other
                        // string fields in this file.
                        string text = validation._message;
                        int num3;
                        if ((text == null))
                        {
                            num3 = 0;
                        }
                        else
                        {
                            num3 = text.GetHashCode();
                        }
                        num_1 = num2 + (num3 + (unchecked((int)(num_1 << 6)) + ((int)(num_1 >> 2))));
                        return num_1;
                    }
                case 2:
                    {
                        var genericError = (Morph.Server.FSLogic.Models.WebTasks.GatewayWebSyncError.GenericError)@this;
                        int num_2 = 2;
                        // GenericError and Unreachable each carry one item, but their seeds differ
                        // (2 and 3). Equal items in the two cases therefore still produce
                        // different hashes.
                        num_2 = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, genericError.item) + (unchecked((int)(num_2 << 6)) + ((int)(num_2 >> 2))));
                        return num_2;
                    }
                case 3:
                    {
                        var unreachable = (Morph.Server.FSLogic.Models.WebTasks.GatewayWebSyncError.Unreachable)@this;
                        int num_3 = 3;
                        num_3 = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, unreachable.item) + (unchecked((int)(num_3 << 6)) + ((int)(num_3 >> 2))));
                        return num_3;
                    }
            }
        }
    }
}
namespace App.Connectors {
    /// <summary>
    /// Seeds the static defaults of WebTaskConfiguration when this class is first accessed.
    /// </summary>
    internal static class WebTaskConfigurationDefaults {
        /// <summary>
        /// Because the class declares a static constructor, any read or write of InitMarker first
        /// runs that constructor, which sets the defaults below.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static int InitMarker;

        static WebTaskConfigurationDefaults()
        {
            // Fixes WebTaskConfiguration.version at 1 before the fail-safe value is built.
            Morph.Server.FSLogic.Models.WebTasks.WebTaskConfiguration.version = 1;
            // gfm is 5 while the fail-safe value is constructed and becomes 6 right after, so
            // these assignments must stay in this order around the constructor call.
            Morph.Server.FSLogic.Models.WebTasks.WebTaskConfiguration.gfm = 5;
            // The fail-safe configuration has an empty first string, Developers visibility, an
            // empty plain-text message, no parameter bindings with the flag set to false, and a
            // Nothing success behaviour with empty plain text.
            Morph.Server.FSLogic.Models.WebTasks.WebTaskConfiguration.failSafeValue = new Morph.Server.FSLogic.Models.WebTasks.WebTaskConfiguration("", Morph.Server.FSLogic.Models.WebTasks.WebTaskVisibility.Developers, Morph.Server.FSLogic.Models.WebTasks.MessageText.NewPlainText(string.Empty), new Morph.Server.FSLogic.Models.WebTasks.WebTaskParametersConfiguration(System.Array.Empty<Morph.Server.FSLogic.Models.WebTasks.WebTaskParameterBinding>(), false), Morph.Server.FSLogic.Models.WebTasks.WebTaskSuccessBehaviour.NewNothing(Morph.Server.FSLogic.Models.WebTasks.MessageText.NewPlainText(string.Empty)));
            Morph.Server.FSLogic.Models.WebTasks.WebTaskConfiguration.gfm = 6;
        }
    }
    /// <summary>
    /// Holds the shared mapper from bound web-task parameters to scheduler job parameters.
    /// </summary>
    internal static class JobParameterMappers {
        /// <summary>
        /// Stateless FSharpFunc that builds one JobParameter for each bound parameter. It is reused
        /// through Instance.
        /// </summary>
        [System.Serializable]
        internal sealed class BoundParameterToJobParameter : Microsoft.FSharp.Core.FSharpFunc<Morph.Server.FSLogic.Models.WebTasks.WebTaskBoundParameter, Morph.Scheduler.JobParameter> {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal BoundParameterToJobParameter()
            {
            }

            /// <summary>
            /// Copies parameterName and parameterValue over unchanged and always passes an empty
            /// string as the third constructor argument.
            /// </summary>
            public override Morph.Scheduler.JobParameter Invoke(Morph.Server.FSLogic.Models.WebTasks.WebTaskBoundParameter x) => new Morph.Scheduler.JobParameter(x.parameterName, x.parameterValue, "");

            internal static readonly JobParameterMappers.BoundParameterToJobParameter Instance;

            static BoundParameterToJobParameter()
            {
                Instance = new JobParameterMappers.BoundParameterToJobParameter();
            }
        }
    }
    /// <summary>
    /// Shared FSharpFunc objects for picking names from parameter bindings and for moving bindings
    /// to and from XML.
    /// </summary>
    internal static class WebTaskBindingConverters {
        /// <summary>
        /// Maps a parameter binding to an optional parameter name, keeping only bindings whose
        /// source has one specific tag.
        /// </summary>
        [System.Serializable]
        internal sealed class BindingSourceParameterNameSelector : Microsoft.FSharp.Core.FSharpFunc<Morph.Server.FSLogic.Models.WebTasks.WebTaskParameterBinding, Microsoft.FSharp.Core.FSharpOption<string>> {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal BindingSourceParameterNameSelector()
            {
            }

            /// <summary>
            /// Only a bindingSource whose Tag is 5 yields Some(parameter.name). Every other tag
            /// returns null, which is F#'s None, so no name comes from those bindings.
            /// </summary>
            public override Microsoft.FSharp.Core.FSharpOption<string> Invoke(Morph.Server.FSLogic.Models.WebTasks.WebTaskParameterBinding x) => ((x.bindingSource.Tag == 5) ? Microsoft.FSharp.Core.FSharpOption<string>.Some(x.parameter.name) : null);

            internal static readonly WebTaskBindingConverters.BindingSourceParameterNameSelector Instance;

            static BindingSourceParameterNameSelector()
            {
                Instance = new WebTaskBindingConverters.BindingSourceParameterNameSelector();
            }
        }

        /// <summary>
        /// Serializes one parameter binding to an XElement named "Binding" by delegating to the
        /// binding's own ToXml.
        /// </summary>
        [System.Serializable]
        internal sealed class BindingToXmlConverter : Microsoft.FSharp.Core.FSharpFunc<Morph.Server.FSLogic.Models.WebTasks.WebTaskParameterBinding, System.Xml.Linq.XElement> {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal BindingToXmlConverter()
            {
            }

            /// <summary>
            /// The element name is fixed here, so every binding in a sequence mapped with this
            /// function is written as a "Binding" element.
            /// </summary>
            public override System.Xml.Linq.XElement Invoke(Morph.Server.FSLogic.Models.WebTasks.WebTaskParameterBinding x) => x.ToXml("Binding");

            internal static readonly WebTaskBindingConverters.BindingToXmlConverter Instance;

            static BindingToXmlConverter()
            {
                Instance = new WebTaskBindingConverters.BindingToXmlConverter();
            }
        }

        /// <summary>
        /// Rebuilds a parameter binding from an XElement through
        /// WebTaskParameterBinding.NewFromXml. How it handles malformed elements is decided there,
        /// not here.
        /// </summary>
        [System.Serializable]
        internal sealed class XmlToBindingConverter : Microsoft.FSharp.Core.FSharpFunc<System.Xml.Linq.XElement, Morph.Server.FSLogic.Models.WebTasks.WebTaskParameterBinding> {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal XmlToBindingConverter()
            {
            }

            public override Morph.Server.FSLogic.Models.WebTasks.WebTaskParameterBinding Invoke(System.Xml.Linq.XElement data) => Morph.Server.FSLogic.Models.WebTasks.WebTaskParameterBinding.NewFromXml(data);

            internal static readonly WebTaskBindingConverters.XmlToBindingConverter Instance;

            static XmlToBindingConverter()
            {
                Instance = new WebTaskBindingConverters.XmlToBindingConverter();
            }
        }
    }
}
namespace App.Connectors {
    /// <summary>
    /// Seeds the static defaults of WebSpaceConfiguration when this class is first accessed.
    /// </summary>
    internal static class WebSpaceConfigurationDefaults {
        /// <summary>
        /// Any access to InitMarker forces the static constructor below to run first, because the
        /// class declares one.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static int InitMarker;

        static WebSpaceConfigurationDefaults()
        {
            // version is set before the stage marker and before the fail-safe value is built.
            Morph.Server.FSLogic.Models.WebTasks.WebSpaceConfiguration.version = 1;
            // InitStage is 3 while the fail-safe value is constructed and 4 afterwards, so the order of
            // these lines matters.
            Morph.Server.FSLogic.Models.WebTasks.WebSpaceConfiguration.InitStage = 3;
            // The fail-safe web-space configuration is built from three empty strings.
            Morph.Server.FSLogic.Models.WebTasks.WebSpaceConfiguration.failSafeValue = new Morph.Server.FSLogic.Models.WebTasks.WebSpaceConfiguration("", "", "");
            Morph.Server.FSLogic.Models.WebTasks.WebSpaceConfiguration.InitStage = 4;
        }
    }
}
