/*
 * Two F# function objects for text checks: one tests a single character for a period, and the
 * other applies that test across a whole string.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;


namespace DotText
{
    internal static class DotPredicates
    {
        [Serializable]
        internal sealed class DotCharPredicate:FSharpFunc<char,bool>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal DotCharPredicate()
            {
            }
            public override bool Invoke(char z)
            {
                return z=='.';
            }
        }

        [Serializable]
        internal sealed class AllDotsPredicate:FSharpFunc<string,bool>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal AllDotsPredicate()
            {
            }
            /// <summary>
            /// Stops at the first non-period character. An empty string has none, so it yields
            /// true, while "..a" yields false.
            /// </summary>
            public override bool Invoke(string x)
            {
                return SeqModule.ForAll<char>(new DotCharPredicate(), x);
            }
        }
    }
}
