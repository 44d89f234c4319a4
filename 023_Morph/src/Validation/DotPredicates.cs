/*
 * Provides F# function objects for predicates: one tests whether a character is a dot, and the
 * other applies that test to each character of a string through Seq.forall.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Validation
{
    internal static class DotPredicates
    {
        [Serializable]
        internal sealed class DotCharPredicate : FSharpFunc<char, bool>
        {
            [DebuggerNonUserCode]
            internal DotCharPredicate()
            {
            }

            public override bool Invoke(char z)
            {
                return z == '.';
            }
        }

        [Serializable]
        internal sealed class AllDotsPredicate : FSharpFunc<string, bool>
        {
            [DebuggerNonUserCode]
            internal AllDotsPredicate()
            {
            }
            /// <summary>
            /// A string such as "..." yields true, while "a." yields false because Seq.forall stops
            /// at 'a'.
            /// </summary>
            public override bool Invoke(string x)
            {
                return SeqModule.ForAll<char>(new DotCharPredicate(), x);
            }
        }
    }
}
