/*
 * Wraps F# string functions in C# classes marked serializable: StringFunction forwards each call
 * to its inner function, CurriedStringFunction applies the first argument and wraps the partial
 * result in a StringFunction, and ChangeDetector compares a stored hash with an existing value and
 * writes the outcome into a shared F# reference cell.
 */
using System;
using Microsoft.FSharp.Core;

namespace App.Functional
{
    internal static class FunctionWrappers
    {
        [Serializable]
        internal sealed class StringFunction : FSharpFunc<string, string>
        {
            public FSharpFunc<string, string> Inner;

            internal StringFunction(FSharpFunc<string, string> inner)
            {
                this.Inner = inner;
            }

            public override string Invoke(string input)
            {
                return Inner.Invoke(input);
            }
        }

        [Serializable]
        internal sealed class CurriedStringFunction : FSharpFunc<string, FSharpFunc<string, string>>
        {
            public FSharpFunc<string, FSharpFunc<string, string>> Inner;

            internal CurriedStringFunction(FSharpFunc<string, FSharpFunc<string, string>> inner)
            {
                this.Inner = inner;
            }

            public override FSharpFunc<string, string> Invoke(string input)
            {
                FSharpFunc<string, string> partial = Inner.Invoke(input);
                // Wrapping the partial application means the second stage of the curried call is
                // also a StringFunction.
                return new StringFunction(partial);
            }
        }

        [Serializable]
        internal sealed class ChangeDetector
        {
            public int hashcode;
            public FSharpRef<bool> _shouldNotify;

            public ChangeDetector(int hashcode, FSharpRef<bool> _shouldNotify)
            {
                this.hashcode = hashcode;
                this._shouldNotify = _shouldNotify;
            }

            internal int Invoke(string key, int existingValue)
            {
                // The flag becomes true only when the values differ. For example, an existing
                // value of 5 against a stored hash of 7 gives true. The stored hash is returned
                // either way.
                _shouldNotify.contents = existingValue != hashcode;
                return hashcode;
            }
        }
    }
}
