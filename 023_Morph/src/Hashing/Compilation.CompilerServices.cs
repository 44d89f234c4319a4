/*
 * Adapts a curried two-string F# function and records hash changes through a shared flag.
 * CurriedStringFunc applies the wrapped function to the first string. It then wraps the partial
 * function that comes back in a ForwardingFunc, which applies it to the second string.
 * HashChangeNotifier keeps one hash code and a ref cell that it shares with whoever built it, and
 * it writes that cell on every Invoke.
 */
namespace Hashing
{
    using FSharpAction = Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>;


    internal static class CurriedFunctions
    {
        [System.Serializable]
        internal sealed class ForwardingFunc : Microsoft.FSharp.Core.FSharpFunc<string, string>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, string> InnerFunction;

            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal ForwardingFunc(Microsoft.FSharp.Core.FSharpFunc<string, string> innerFunction) : base()
            {
                InnerFunction = innerFunction;
            }

            public override string Invoke(string arg20) => InnerFunction.Invoke(arg20);
        }

        [System.Serializable]
        internal sealed class CurriedStringFunc
            : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAction Function;

            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal CurriedStringFunc(FSharpAction function) : base() => Function = function;

            /// <summary>
            /// A chain such as f.Invoke(a).Invoke(b) ends with the result of Function for a and b.
            /// </summary>
            public override Microsoft.FSharp.Core.FSharpFunc<string, string> Invoke(string arg10)
            {
                Microsoft.FSharp.Core.FSharpFunc<string, string> innerFunction = Function.Invoke(arg10);
                // The partial result is wrapped rather than returned as is, so every second-stage
                // call passes through ForwardingFunc.Invoke.
                return new ForwardingFunc(innerFunction);
            }
        }

        [System.Serializable]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [System.Runtime.CompilerServices.SpecialName]
        [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed class HashChangeNotifier
        {
            public int hashcode;

            /// <summary>
            /// The creator holds the same cell, so it reads the flag after each Invoke.
            /// </summary>
            public Microsoft.FSharp.Core.FSharpRef<bool> _shouldNotify;

            public HashChangeNotifier(int hashcode, Microsoft.FSharp.Core.FSharpRef<bool> _shouldNotify)
            {
                this.hashcode = hashcode;
                this._shouldNotify = _shouldNotify;
            }

            internal int Invoke(string _arg1, int existingValue)
            {
                // With hashcode 42, an existingValue of 42 stores false and 7 stores true. The
                // string argument is never read.
                _shouldNotify.contents = existingValue != hashcode ? true : false;
                return hashcode;
            }
        }
    }
}
