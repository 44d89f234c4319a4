/*
 * Provides small function objects that F# code calls through their Invoke overrides. Three of them
 * stand alone. One picks Table instances out of model objects as an option, one exposes a model
 * object's actions as a typed sequence, and one tests parameters for an exact name. The rest come
 * in pairs: a curried wrapper applies an outer two-argument function to its first argument and
 * wraps the partial result in an adapter, which forwards the second argument unchanged.
 */
namespace FunctionWrappers
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Text;
    using global::System.Threading.Tasks;

    using FSharpFunc_2__3 = Microsoft.FSharp.Core.FSharpFunc<Morph.CSContracts.ModelObject, Microsoft.FSharp.Core.FSharpOption<Morph.CSContracts.Table>>;

    using FSharpFunc_2__4 = Microsoft.FSharp.Core.FSharpFunc<Morph.CSContracts.ModelObject, System.Collections.Generic.IEnumerable<Morph.CSContracts.Actions.ActionBase>>;

    using FSharpFunc_2__5 = Microsoft.FSharp.Core.FSharpFunc<Morph.CSContracts.Parameters.ParameterBase, bool>;

    using FSharpFunc_2__9 = Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>;

    using FSharpFunc_2__10 = Microsoft.FSharp.Core.FSharpFunc<string, string>;

    using FSharpFunc_2__11 = Microsoft.FSharp.Core.FSharpFunc<decimal, string>;

    using FSharpFunc_2__12 = Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<decimal, string>>;

    internal static class Closures
    {
        /// <summary>
        /// Choose-style function for tables: it maps any model object to an option that holds the
        /// object only when it is a Table.
        /// </summary>
        [Serializable]
        internal sealed class TableOptionFunction : FSharpFunc_2__3
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal TableOptionFunction() {}

            public override Microsoft.FSharp.Core.FSharpOption<Morph.CSContracts.Table> Invoke(Morph.CSContracts.ModelObject modelObject)
            {
                // The as-cast yields null both for an object that is not a Table and for a null
                // argument, so both cases end in None.
                Morph.CSContracts.Table candidate = modelObject as Morph.CSContracts.Table;
                // F# represents the None case of an option as null, so returning null in the else
                // branch is the empty result.
                if (!(candidate is null))
                {
                    Morph.CSContracts.Table table = candidate;
                    return Microsoft.FSharp.Core.FSharpOption<Morph.CSContracts.Table>.Some(table);
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Maps a model object to its Actions, typed as a sequence of ActionBase.
        /// </summary>
        [Serializable]
        internal sealed class ActionsSequenceFunction : FSharpFunc_2__4
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal ActionsSequenceFunction() {}

            public override System.Collections.Generic.IEnumerable<Morph.CSContracts.Actions.ActionBase> Invoke(Morph.CSContracts.ModelObject modelObject)
            {
                // Actions is read as a non-generic IEnumerable; a null model object throws
                // NullReferenceException here.
                System.Collections.IEnumerable actions = modelObject.Actions;
                // Seq.cast casts each element as it is enumerated, so an element that is not an
                // ActionBase throws InvalidCastException during iteration, not at this call.
                return Microsoft.FSharp.Collections.SeqModule.Cast<Morph.CSContracts.Actions.ActionBase>(actions);
            }
        }

        /// <summary>
        /// Predicate that is true when a parameter's Name equals the name captured at construction.
        /// </summary>
        [Serializable]
        internal sealed class ParameterNameMatcher : FSharpFunc_2__5
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal ParameterNameMatcher(string name)
            {
                this.name = name;
            }

            /// <summary>
            /// Compared on every Invoke; it is public and mutable, so changing it changes later
            /// matches.
            /// </summary>
            public string name;

            public override bool Invoke(Morph.CSContracts.Parameters.ParameterBase parameter)
            {
                // string.Equals(string, string) is ordinal and case-sensitive: with name "Rate",
                // "Rate" matches and "rate" does not; two nulls are equal, and a null against a
                // non-null is not.
                return string.Equals(parameter.Name, this.name);
            }
        }

        /// <summary>
        /// Curried two-string function over an existing one: for outer f, Invoke("a") returns a
        /// function whose Invoke("b") gives f's result for "a" and then "b".
        /// </summary>
        [Serializable]
        internal sealed class CurriedStringFunction : FSharpFunc_2__9
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal CurriedStringFunction(FSharpFunc_2__9 outer)
            {
                this.Outer = outer;
            }

            /// <summary>
            /// Function being wrapped; kept out of debugger views.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc_2__9 Outer;

            public override FSharpFunc_2__10 Invoke(string text)
            {
                // The outer function is applied to the first argument here, once per call to this
                // Invoke, and every later call on the returned adapter reuses that partial result.
                FSharpFunc_2__10 f = this.Outer.Invoke(text);
                return new Closures.StringFunctionAdapter(f);
            }
        }

        /// <summary>
        /// Second stage of CurriedStringFunction: it passes each string to the captured partial
        /// function and returns that result unchanged.
        /// </summary>
        [Serializable]
        internal sealed class StringFunctionAdapter : FSharpFunc_2__10
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal StringFunctionAdapter(FSharpFunc_2__10 inner)
            {
                this.Inner = inner;
            }

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc_2__10 Inner;

            public override string Invoke(string text)
            {
                return this.Inner.Invoke(text);
            }
        }

        /// <summary>
        /// Same two-step behaviour as CurriedStringFunction, but the second stage is a
        /// StringFunctionAdapterAlt.
        /// </summary>
        [Serializable]
        internal sealed class CurriedStringFunctionAlt : FSharpFunc_2__9
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal CurriedStringFunctionAlt(FSharpFunc_2__9 outer)
            {
                this.Outer = outer;
            }

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc_2__9 Outer;

            public override FSharpFunc_2__10 Invoke(string text)
            {
                FSharpFunc_2__10 f = this.Outer.Invoke(text);
                return new Closures.StringFunctionAdapterAlt(f);
            }
        }

        /// <summary>
        /// Forwards each call to Inner, exactly as StringFunctionAdapter does.
        /// </summary>
        [Serializable]
        internal sealed class StringFunctionAdapterAlt : FSharpFunc_2__10
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal StringFunctionAdapterAlt(FSharpFunc_2__10 inner)
            {
                this.Inner = inner;
            }

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc_2__10 Inner;

            public override string Invoke(string text)
            {
                return this.Inner.Invoke(text);
            }
        }

        /// <summary>
        /// Curried function whose first argument is a string and whose second is a decimal; for
        /// example, Invoke("x").Invoke(2.5m) returns the outer function's result for "x" and 2.5.
        /// </summary>
        [Serializable]
        internal sealed class CurriedStringDecimalFunction : FSharpFunc_2__12
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal CurriedStringDecimalFunction(FSharpFunc_2__12 outer)
            {
                this.Outer = outer;
            }

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc_2__12 Outer;

            public override FSharpFunc_2__11 Invoke(string text)
            {
                // Partial application happens here, before any decimal is supplied.
                FSharpFunc_2__11 f = this.Outer.Invoke(text);
                return new Closures.DecimalStringFunctionAdapter(f);
            }
        }

        /// <summary>
        /// Passes the decimal straight to the captured partial function and returns its string.
        /// </summary>
        [Serializable]
        internal sealed class DecimalStringFunctionAdapter : FSharpFunc_2__11
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal DecimalStringFunctionAdapter(FSharpFunc_2__11 inner)
            {
                this.Inner = inner;
            }

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc_2__11 Inner;

            public override string Invoke(decimal value)
            {
                return this.Inner.Invoke(value);
            }
        }

        /// <summary>
        /// A third string-to-string wrapper with the same two-step behaviour, paired with
        /// StringFunctionSecondAdapter.
        /// </summary>
        [Serializable]
        internal sealed class CurriedStringFunctionSecond : FSharpFunc_2__9
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal CurriedStringFunctionSecond(FSharpFunc_2__9 outer)
            {
                this.Outer = outer;
            }

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc_2__9 Outer;

            public override FSharpFunc_2__10 Invoke(string text)
            {
                FSharpFunc_2__10 f = this.Outer.Invoke(text);
                return new Closures.StringFunctionSecondAdapter(f);
            }
        }

        /// <summary>
        /// Forwards the second string to Inner and returns its result unchanged.
        /// </summary>
        [Serializable]
        internal sealed class StringFunctionSecondAdapter : FSharpFunc_2__10
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal StringFunctionSecondAdapter(FSharpFunc_2__10 inner)
            {
                this.Inner = inner;
            }

            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc_2__10 Inner;

            public override string Invoke(string text)
            {
                return this.Inner.Invoke(text);
            }
        }
    }
}
