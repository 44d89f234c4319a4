/*
 * Wraps a curried two-int F# function. CurriedIntClosure applies it to the first int and wraps the
 * partial result in ForwardingIntClosure, which hands the second int on unchanged and returns its
 * Unit.
 */
namespace FSharpClosures {
    using System;
    using System.Diagnostics;
    using Microsoft.FSharp.Core;
    static class CurriedClosures {
        [Serializable]
        internal sealed class CurriedIntClosure : FSharpFunc<int, FSharpFunc<int, Unit>> {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, FSharpFunc<int, Unit>> Inner;
            [DebuggerNonUserCode]
            internal CurriedIntClosure(FSharpFunc<int, FSharpFunc<int, Unit>> a) : base() {
                this.Inner = a;
            }
            public override FSharpFunc<int, Unit> Invoke(int a) {
                // The wrapped function runs on the first argument alone, before any second int is
                // given, so whatever it does at that stage happens once per first call.
                FSharpFunc<int, Unit> b = Inner.Invoke(a);
                return new ForwardingIntClosure(b);
            }
        }
        [Serializable]
        internal sealed class ForwardingIntClosure : FSharpFunc<int, Unit> {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, Unit> Inner;
            [DebuggerNonUserCode]
            internal ForwardingIntClosure(FSharpFunc<int, Unit> a) : base() {
                this.Inner = a;
            }
            public override Unit Invoke(int a) {
                return Inner.Invoke(a);
            }
        }
    }
}
