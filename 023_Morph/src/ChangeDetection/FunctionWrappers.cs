/*
 * Forwards each string call to a stored inner F# function; the two-argument form takes its first
 * argument and returns the resulting one-argument function, wrapped. HashChangeTracker compares a
 * stored hash with an existing one and records the result in a reference cell that it shares with
 * the caller.
 */
using Microsoft.FSharp.Core;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ChangeDetection
{
    internal static class FunctionWrappers
    {
        /// <summary>
        /// Invoke adds no behaviour of its own: the input and the result pass through InnerFunction
        /// unchanged.
        /// </summary>
        [Serializable]
        internal sealed class StringFunctionWrapper : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> InnerFunction;

            [DebuggerNonUserCode]
            internal StringFunctionWrapper(FSharpFunc<string, string> innerFunction)
            {
                this.InnerFunction = innerFunction;
            }

            public override string Invoke(string input)
            {
                return this.InnerFunction.Invoke(input);
            }
        }

        [Serializable]
        internal sealed class CurriedStringFunction : FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> InnerFunction;

            [DebuggerNonUserCode]
            internal CurriedStringFunction(FSharpFunc<string, FSharpFunc<string, string>> innerFunction)
            {
                this.InnerFunction = innerFunction;
            }

            public override FSharpFunc<string, string> Invoke(string firstArgument)
            {
                // Applying the first argument yields the remaining one-argument function, which is
                // wrapped so the second call also goes through StringFunctionWrapper.
                FSharpFunc<string, string> partialFunction = this.InnerFunction.Invoke(firstArgument);
                return new StringFunctionWrapper(partialFunction);
            }
        }

        [Serializable]
        [CompilationMapping(SourceConstructFlags.Closure)]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        internal sealed class HashChangeTracker
        {
            public int hashcode;

            /// <summary>
            /// The caller holds this same FSharpRef, so it can read the flag that Invoke writes.
            /// </summary>
            public FSharpRef<bool> _shouldNotify;

            public HashChangeTracker(int hashcode, FSharpRef<bool> _shouldNotify)
            {
                this.hashcode = hashcode;
                this._shouldNotify = _shouldNotify;
            }

            /// <summary>
            /// The key is ignored. With hashcode 42, an existingValue of 42 sets the flag false and
            /// returns 42; an existingValue of 7 sets it true and still returns 42.
            /// </summary>
            internal int Invoke(string key, int existingValue)
            {
                this._shouldNotify.contents = (existingValue != this.hashcode);
                return this.hashcode;
            }
        }
    }
}
