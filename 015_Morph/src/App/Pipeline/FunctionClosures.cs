/*
 * Holds small serializable F# function objects for the pipeline to pass into F# collection and
 * formatting code. Three are single-step functions: one keeps only tables from model objects as an
 * option, one exposes an object's actions as a typed sequence, and one tests a parameter's name
 * against a stored string. The rest come in combiner and applier pairs for two-argument curried
 * functions. A combiner applies its wrapped function to the first argument and hands the partial
 * result to its applier, which forwards the second argument unchanged. Neither class holds any
 * state beyond the function it was built with.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace App.Pipeline
{
    internal static class FunctionClosures
    {
        /// FSharpFunc<T1,TResult> representing an anonymous function /f
        [Serializable]
        internal sealed class TableSelector : FSharpFunc<ModelObject,FSharpOption<Table>>
        {
            [DebuggerNonUserCode]
              internal TableSelector()
              {
              }
            /// <summary>
            /// Returns Some when the object is a Table and null otherwise; null is how
            /// FSharpOption&lt;Table&gt; represents None, so the result must be tested for None
            /// before its value is read.
            /// </summary>
            public override FSharpOption<Table> Invoke(ModelObject obj)
            {
                {
                    Table table = obj as Table;
                    if (table != null) {
                        Table t = table;
                        return FSharpOption<Table>.Some(t);
                    }
                }
                return null;
            }
        }
        /// FSharpFunc<T1,TResult> representing an anonymous function /f
        [Serializable]
        internal sealed class ActionSequenceSelector : FSharpFunc<ModelObject,IEnumerable<ActionBase>>
        {
            [DebuggerNonUserCode]
              internal ActionSequenceSelector()
              {
              }
            public override IEnumerable<ActionBase> Invoke(ModelObject x)
            {
                // Seq.cast is lazy: each element of Actions is cast to ActionBase only when
                // enumerated, so an element of another type raises InvalidCastException at that
                // point rather than here.
                return SeqModule.Cast<ActionBase>(x.Actions);
            }
        }
        /// FSharpFunc<T1,TResult> representing an anonymous function /f
        [Serializable]
        internal sealed class NameMatchPredicate : FSharpFunc<ParameterBase,bool>
        {
            [DebuggerNonUserCode]
              internal NameMatchPredicate(string value)
              {
                name = value;
              }
            /// <summary>
            /// The static string.Equals compares ordinally and case-sensitively; two null names
            /// count as a match, but a null on only one side does not. Example: a stored name
            /// "Width" matches "Width" but not "width".
            /// </summary>
            public override bool Invoke(ParameterBase x)
            {
                return string.Equals(x.Name, name);
            }

            /// <summary>
            /// The name every parameter is compared against, supplied to the constructor.
            /// </summary>
            public string name;
        }

        /// FSharpFunc<T1,TResult> representing an anonymous function /f
        [Serializable]
        internal sealed class PrefixedStringCombiner : FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> Outer;

            /// <summary>
            /// Applies Outer to the first argument only and wraps the resulting one-argument
            /// function, so calling the result with a second string gives exactly
            /// Outer(match)(str); a new applier is allocated on every call.
            /// </summary>
            public override FSharpFunc<string, string> Invoke(string match)
            {
                FSharpFunc<string, string> inner = this.Outer.Invoke(match);
                return new PrefixedStringApplier(inner);
            }

            [DebuggerNonUserCode]
            internal PrefixedStringCombiner(FSharpFunc<string, FSharpFunc<string, string>> outer)
            {
                this.Outer = outer;
            }
        }

        /// FSharpFunc<T1,TResult> representing an anonymous function /f
        [Serializable]
        internal sealed class PrefixedStringApplier : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> Inner;

            /// <summary>
            /// Forwards to Inner without changing the argument or the result, so the applier adds a
            /// layer of indirection and nothing else.
            /// </summary>
            public override string Invoke(string str)
            {
                return this.Inner.Invoke(str);
            }

            [DebuggerNonUserCode]
            internal PrefixedStringApplier(FSharpFunc<string, string> inner)
            {
                this.Inner = inner;
            }
        }

        /// FSharpFunc<T1,TResult> representing an anonymous function /f
        [Serializable]
        internal sealed class SuffixedStringCombiner : FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> Outer;

            /// <summary>
            /// Same two-step scheme as the prefixed pair: the first string fixes Outer's first
            /// argument, and the returned applier takes the second.
            /// </summary>
            public override FSharpFunc<string, string> Invoke(string match)
            {
                FSharpFunc<string, string> inner = this.Outer.Invoke(match);
                return new SuffixedStringApplier(inner);
            }

            [DebuggerNonUserCode]
            internal SuffixedStringCombiner(FSharpFunc<string, FSharpFunc<string, string>> outer)
            {
                this.Outer = outer;
            }
        }

        /// FSharpFunc<T1,TResult> representing an anonymous function /f
        [Serializable]
        internal sealed class SuffixedStringApplier : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> Inner;

            public override string Invoke(string str)
            {
                return this.Inner.Invoke(str);
            }

            [DebuggerNonUserCode]
            internal SuffixedStringApplier(FSharpFunc<string, string> inner)
            {
                this.Inner = inner;
            }
        }

        /// FSharpFunc<T1,TResult> representing an anonymous function /f
        [Serializable]
        internal sealed class DecimalStringCombiner : FSharpFunc<string, FSharpFunc<decimal, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<decimal, string>> Outer;

            /// <summary>
            /// The second argument is a decimal here. For example, Invoke("x") followed by
            /// Invoke(2.5m) on the returned applier yields Outer("x")(2.5m).
            /// </summary>
            public override FSharpFunc<decimal, string> Invoke(string match)
            {
                FSharpFunc<decimal, string> inner = this.Outer.Invoke(match);
                return new DecimalStringApplier(inner);
            }

            [DebuggerNonUserCode]
            internal DecimalStringCombiner(FSharpFunc<string, FSharpFunc<decimal, string>> outer)
            {
                this.Outer = outer;
            }
        }

        /// FSharpFunc<T1,TResult> representing an anonymous function /f
        [Serializable]
        internal sealed class DecimalStringApplier : FSharpFunc<decimal, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<decimal, string> Inner;

            public override string Invoke(decimal dec)
            {
                return this.Inner.Invoke(dec);
            }

            [DebuggerNonUserCode]
            internal DecimalStringApplier(FSharpFunc<decimal, string> inner)
            {
                this.Inner = inner;
            }
        }

        /// FSharpFunc<T1,TResult> representing an anonymous function /f
        [Serializable]
        internal sealed class InfixStringCombiner : FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> Outer;

            /// <summary>
            /// Partial application of Outer to match, wrapped so that the applier's Invoke finishes
            /// the call with the second string.
            /// </summary>
            public override FSharpFunc<string, string> Invoke(string match)
            {
                FSharpFunc<string, string> inner = this.Outer.Invoke(match);
                return new InfixStringApplier(inner);
            }

            [DebuggerNonUserCode]
            internal InfixStringCombiner(FSharpFunc<string, FSharpFunc<string, string>> outer)
            {
                this.Outer = outer;
            }
        }

        /// FSharpFunc<T1,TResult> representing an anonymous function /f
        [Serializable]
        internal sealed class InfixStringApplier : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> Inner;

            public override string Invoke(string str)
            {
                return this.Inner.Invoke(str);
            }

            [DebuggerNonUserCode]
            internal InfixStringApplier(FSharpFunc<string, string> inner)
            {
                this.Inner = inner;
            }
        }
    }
}
