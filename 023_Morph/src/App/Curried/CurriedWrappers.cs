/*
 * Wraps F# curried string functions so each application passes through a serializable adapter, and
 * provides an updater that replaces an existing value with a stored hash code while flagging in a
 * shared ref cell whether the two differed.
 */
using System;
using Microsoft.FSharp.Core;

namespace App.Curried
{
    internal static class CurriedWrappers
    {
        [Serializable]
        internal sealed class StringFuncAdapter : FSharpFunc<string, string>
        {
            public FSharpFunc<string, string> Inner;

            internal StringFuncAdapter(FSharpFunc<string, string> inner)
            {
                this.Inner = inner;
            }

            public override string Invoke(string value)
            {
                return Inner.Invoke(value);
            }
        }

        [Serializable]
        internal sealed class CurriedStringBinder : FSharpFunc<string, FSharpFunc<string, string>>
        {
            public FSharpFunc<string, FSharpFunc<string, string>> Inner;

            internal CurriedStringBinder(FSharpFunc<string, FSharpFunc<string, string>> inner)
            {
                this.Inner = inner;
            }

            public override FSharpFunc<string, string> Invoke(string first)
            {
                FSharpFunc<string, string> bound = Inner.Invoke(first);
                // The partially applied result still waits for the second string, and wrapping it
                // routes that later call through StringFuncAdapter.Invoke.
                return new StringFuncAdapter(bound);
            }
        }

        [Serializable]
        internal sealed class HashChangeUpdater
        {
            public int hashcode;
            public FSharpRef<bool> _shouldNotify;

            public HashChangeUpdater(int hashcode, FSharpRef<bool> _shouldNotify)
            {
                this.hashcode = hashcode;
                this._shouldNotify = _shouldNotify;
            }

            internal int Invoke(string key, int existingValue)
            {
                // Whoever shares this ref cell can read the flag after the update. For example, an
                // existing value of 5 with hashcode 7 sets it true, while an existing 7 sets it
                // false, and 7 is returned either way.
                _shouldNotify.contents = existingValue != hashcode;
                return hashcode;
            }
        }
    }
}
