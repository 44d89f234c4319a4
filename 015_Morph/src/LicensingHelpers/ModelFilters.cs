/*
 * Provides F# function objects used to query a model: picking out tables, reading actions,
 * filtering and naming parameters, and forwarding curried string functions. Stateless selectors
 * are shared through a static Instance, while predicates capture the name or name set they compare
 * against in a field set by the constructor. The curried composer and transformer classes behave
 * like those in CurriedStringFunctions, applying the captured function to the first argument and
 * wrapping the partial result in an adapter that forwards the second.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;

namespace LicensingHelpers
{
    internal static class ModelFilters
    {
        internal sealed class TableSelector : FSharpFunc<ModelObject, FSharpOption<Table>>
        {
            /// <summary>
            /// Holds no state, so one shared instance serves every call.
            /// </summary>
            internal static readonly TableSelector Instance = new TableSelector();

            internal TableSelector()
            {
            }

            public override FSharpOption<Table> Invoke(ModelObject modelObject)
            {
                if (modelObject is Table table)
                {
                    return FSharpOption<Table>.Some(table);
                }
                // null is F# None, so any object that is not a Table, including a null object,
                // yields None.
                return null;
            }
        }

        internal sealed class CurriedNameComposer : FSharpFunc<string, FSharpFunc<string, string>>
        {
            public FSharpFunc<string, FSharpFunc<string, string>> FirstFunction;

            internal CurriedNameComposer(FSharpFunc<string, FSharpFunc<string, string>> firstFunction)
            {
                FirstFunction = firstFunction;
            }

            public override FSharpFunc<string, string> Invoke(string value)
            {
                // The first function runs as soon as the first string arrives; only its partial
                // result is handed to the adapter.
                FSharpFunc<string, string> next = FirstFunction.Invoke(value);
                return new CurriedNameAdapter(next);
            }
        }

        internal sealed class CurriedNameAdapter : FSharpFunc<string, string>
        {
            public FSharpFunc<string, string> SecondFunction;

            internal CurriedNameAdapter(FSharpFunc<string, string> secondFunction)
            {
                SecondFunction = secondFunction;
            }

            public override string Invoke(string value)
            {
                return SecondFunction.Invoke(value);
            }
        }

        /// <summary>
        /// Same behaviour as CurriedNameComposer apart from the adapter type it returns.
        /// </summary>
        internal sealed class CurriedNameTransformer : FSharpFunc<string, FSharpFunc<string, string>>
        {
            public FSharpFunc<string, FSharpFunc<string, string>> FirstFunction;

            internal CurriedNameTransformer(FSharpFunc<string, FSharpFunc<string, string>> firstFunction)
            {
                FirstFunction = firstFunction;
            }

            public override FSharpFunc<string, string> Invoke(string value)
            {
                FSharpFunc<string, string> next = FirstFunction.Invoke(value);
                return new CurriedNameTransformAdapter(next);
            }
        }

        internal sealed class CurriedNameTransformAdapter : FSharpFunc<string, string>
        {
            public FSharpFunc<string, string> SecondFunction;

            internal CurriedNameTransformAdapter(FSharpFunc<string, string> secondFunction)
            {
                SecondFunction = secondFunction;
            }

            public override string Invoke(string value)
            {
                return SecondFunction.Invoke(value);
            }
        }

        internal sealed class ParameterNotOverriddenPredicate : FSharpFunc<ParameterBase, bool>
        {
            public FSharpSet<string> overridenParameterNamesSet;

            internal ParameterNotOverriddenPredicate(FSharpSet<string> overridenParameterNamesSet)
            {
                this.overridenParameterNamesSet = overridenParameterNamesSet;
            }

            /// <summary>
            /// True only for a non-calculated parameter whose name is absent from the set: with the
            /// set holding Width, a plain parameter named Width gives false, one named Height gives
            /// true, and a calculated Height gives false.
            /// </summary>
            public override bool Invoke(ParameterBase parameter)
            {
                if (parameter.IsCalculated)
                {
                    return false;
                }
                // The membership test is an exact, case-sensitive match on the name.
                return !SetModule.Contains(parameter.Name, overridenParameterNamesSet);
            }
        }

        internal sealed class ActionsSelector : FSharpFunc<ModelObject, IEnumerable<ActionBase>>
        {
            internal static readonly ActionsSelector Instance = new ActionsSelector();

            internal ActionsSelector()
            {
            }

            public override IEnumerable<ActionBase> Invoke(ModelObject modelObject)
            {
                // The cast is lazy, so an element that is not an ActionBase only throws
                // InvalidCastException when the sequence is enumerated, not here.
                return SeqModule.Cast<ActionBase>((IEnumerable)modelObject.Actions);
            }
        }

        internal sealed class ParameterNameMatcher : FSharpFunc<ParameterBase, bool>
        {
            public string name;

            internal ParameterNameMatcher(string name)
            {
                this.name = name;
            }

            public override bool Invoke(ParameterBase parameter)
            {
                // string.Equals here is ordinal and case-sensitive, and two null names count as
                // equal.
                return string.Equals(parameter.Name, name);
            }
        }

        internal sealed class ParameterNameEqualityMatcher : FSharpFunc<ParameterBase, bool>
        {
            public string name;

            internal ParameterNameEqualityMatcher(string name)
            {
                this.name = name;
            }

            /// <summary>
            /// Compares exactly as ParameterNameMatcher does.
            /// </summary>
            public override bool Invoke(ParameterBase parameter)
            {
                return string.Equals(parameter.Name, name);
            }
        }

        internal sealed class ParameterNameSelector : FSharpFunc<ParameterBase, string>
        {
            /// <summary>
            /// Shared stateless instance for projecting parameters to their names.
            /// </summary>
            internal static readonly ParameterNameSelector Instance = new ParameterNameSelector();

            internal ParameterNameSelector()
            {
            }

            public override string Invoke(ParameterBase parameter)
            {
                return parameter.Name;
            }
        }
    }
}
