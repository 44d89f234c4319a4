/*
 * Wraps curried F# functions of the shape int -> int -> string -> unit so that each partial
 * application returns another wrapper instead of the raw inner closure. Applying an
 * IntIntStringActionWrapper to an int calls the inner function and wraps its result in an
 * IntStringActionWrapper. Applying that to a second int wraps the next result in a
 * StringActionWrapper. The final string application goes straight to the innermost action. Each
 * wrapper holds only its inner function.
 */
using System;
using System.Diagnostics;
using System.Xml.XPath;
using Microsoft.FSharp.Core;

namespace App.Connectors
{
    internal static class CurriedFunctions2
    {
        [Serializable]
        internal sealed class StringActionWrapper : FSharpFunc<string, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)] public FSharpFunc<string, Unit> InnerFunction;

            internal StringActionWrapper(FSharpFunc<string, Unit> innerFunction)
            {
                this.InnerFunction = innerFunction;
            }

            /// <summary>
            /// This is the last step in the chain: the string goes directly to the inner action, so
            /// any side effect and the returned value come from it.
            /// </summary>
            public override Unit Invoke(string arg30)
            {
                return InnerFunction.Invoke(arg30);
            }
        }

        [Serializable]
        internal sealed class IntStringActionWrapper : FSharpFunc<int, FSharpFunc<string, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)] public FSharpFunc<int, FSharpFunc<string, Unit>> InnerFunction;

            internal IntStringActionWrapper(FSharpFunc<int, FSharpFunc<string, Unit>> innerFunction)
            {
                this.InnerFunction = innerFunction;
            }

            public override FSharpFunc<string, Unit> Invoke(int arg20)
            {
                FSharpFunc<string, Unit> next = InnerFunction.Invoke(arg20);
                // Wrapping the partial result keeps the remaining string step inside the wrapper
                // chain rather than exposing the bare inner closure.
                return new StringActionWrapper(next);
            }
        }

        [Serializable]
        internal sealed class IntIntStringActionWrapper : FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, Unit>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)] public FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, Unit>>> InnerFunction;

            internal IntIntStringActionWrapper(FSharpFunc<int, FSharpFunc<int, FSharpFunc<string, Unit>>> innerFunction)
            {
                this.InnerFunction = innerFunction;
            }

            public override FSharpFunc<int, FSharpFunc<string, Unit>> Invoke(int arg10)
            {
                // The inner function is applied to the first int now. The second int and the
                // string wait for the returned wrapper.
                FSharpFunc<int, FSharpFunc<string, Unit>> next = InnerFunction.Invoke(arg10);
                return new IntStringActionWrapper(next);
            }
        }
    }
}
