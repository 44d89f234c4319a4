/*
 * Adapts F# string functions and tracks hash changes. A curried two-string function is wrapped so
 * that applying its first argument returns a one-argument function that forwards later calls.
 * HashChangeNotifier compares a stored hash with an existing value and writes the result into a
 * ref cell that it shares with its creator.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace ChangeDetection
{
    internal static class UpdateFunctions
    {
        [Serializable]
        internal sealed class DelegatingStringFunction : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> Inner;

            [DebuggerNonUserCode]
            internal DelegatingStringFunction(FSharpFunc<string, string> inner)
            {
                this.Inner = inner;
            }

            public override string Invoke(string value)
            {
                // Each call goes straight to Inner, so this wrapper's results are exactly Inner's
                // results.
                return Inner.Invoke(value);
            }
        }

        [Serializable]
        internal sealed class CurriedStringFunction : FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> Curried;

            [DebuggerNonUserCode]
            internal CurriedStringFunction(FSharpFunc<string, FSharpFunc<string, string>> curried)
            {
                this.Curried = curried;
            }

            public override FSharpFunc<string, string> Invoke(string first)
            {
                FSharpFunc<string, string> partial = Curried.Invoke(first);
                // Each call allocates a new wrapper around the partial application instead of
                // returning it directly.
                return new DelegatingStringFunction(partial);
            }
        }

        [Serializable]
        internal sealed class HashChangeNotifier
        {
            public int hashcode;

            public FSharpRef<bool> _shouldNotify;

            public HashChangeNotifier(int hashcode, FSharpRef<bool> _shouldNotify)
            {
                this.hashcode = hashcode;
                this._shouldNotify = _shouldNotify;
            }

            internal int Invoke(string key, int existingValue)
            {
                // The creator reads the shared cell after Invoke. With a stored hash of 42, an
                // existing 42 sets false and an existing 7 sets true.
                _shouldNotify.contents = existingValue != hashcode;
                // The key is ignored, and the stored hash is returned whether or not it matched.
                return hashcode;
            }
        }
    }
}
