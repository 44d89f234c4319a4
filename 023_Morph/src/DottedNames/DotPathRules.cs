/*
 * Supplies two F# function objects for use as predicates: one tests whether a character is a dot,
 * and the other tests whether every character of a string is a dot.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace DottedNames
{
    internal static class DotPathRules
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
        internal sealed class AllDotsStringPredicate : FSharpFunc<string, bool>
        {
            [DebuggerNonUserCode]
            internal AllDotsStringPredicate()
            {
            }

            public override bool Invoke(string x)
            {
                // ForAll is vacuously true, so an empty string counts as all dots, while "a.b"
                // fails at 'a'.
                return SeqModule.ForAll<char>(new DotCharPredicate(), x);
            }
        }
    }
}
