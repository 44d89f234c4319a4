/*
 * Wraps a curried two-argument F# function so that each stage is delegated. OuterClosure applies
 * the first int to the wrapped function and wraps the resulting partial function in an
 * InnerClosure, which forwards the second int. Calling both stages yields exactly what the wrapped
 * function returns.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Closures
{
    internal static class ClosureWrappers
    {
        [Serializable]
        internal sealed class OuterClosure : FSharpFunc<int, FSharpFunc<int, Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, FSharpFunc<int, Unit>> Inner;

            [DebuggerNonUserCode]
            internal OuterClosure(FSharpFunc<int, FSharpFunc<int, Unit>> inner)
            {
                this.Inner = inner;
            }

            public override FSharpFunc<int, Unit> Invoke(int value)
            {
                FSharpFunc<int, Unit> next = this.Inner.Invoke(value);
                // A fresh InnerClosure is allocated on every first-stage call, so separate partial
                // applications hold separate next functions.
                return new ClosureWrappers.InnerClosure(next);
            }
        }

        [Serializable]
        internal sealed class InnerClosure : FSharpFunc<int, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, Unit> Inner;

            [DebuggerNonUserCode]
            internal InnerClosure(FSharpFunc<int, Unit> inner)
            {
                this.Inner = inner;
            }

            public override Unit Invoke(int value)
            {
                return this.Inner.Invoke(value);
            }
        }
    }
}
