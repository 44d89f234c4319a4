/*
 * Curried string-function wrappers. StringCurryTripleBinder applies its stored function to the
 * first string and passes the remaining function to StringCurryBinderAlt. That binder applies the
 * second string and returns a StringFunctionForwarderAlt for the third. StringCurryBinder and
 * StringFunctionForwarder form a separate two-step chain for two-argument functions. Each step
 * keeps its partial result in a public field, so one intermediate function can be invoked again
 * with different later arguments.
 */
using Microsoft.FSharp.Core;

namespace AuthorizationStateMachines
{
    internal static class StringCurryClosures
    {
        internal sealed class StringFunctionForwarder : FSharpFunc<string, string>
        {
            public FSharpFunc<string, string> Inner;

            internal StringFunctionForwarder(FSharpFunc<string, string> inner)
            {
                Inner = inner;
            }

            public override string Invoke(string value)
            {
                // Adds only indirection; the result is whatever Inner returns.
                return Inner.Invoke(value);
            }
        }

        internal sealed class StringCurryBinder : FSharpFunc<string, FSharpFunc<string, string>>
        {
            public FSharpFunc<string, FSharpFunc<string, string>> Function;

            internal StringCurryBinder(FSharpFunc<string, FSharpFunc<string, string>> function)
            {
                Function = function;
            }

            public override FSharpFunc<string, string> Invoke(string value)
            {
                // Example: with Function as a b -> a + "-" + b, Invoke("k") returns a forwarder,
                // and calling that forwarder with "v" gives "k-v".
                FSharpFunc<string, string> applied = Function.Invoke(value);
                return new StringFunctionForwarder(applied);
            }
        }

        internal sealed class StringFunctionForwarderAlt : FSharpFunc<string, string>
        {
            public FSharpFunc<string, string> Inner;

            internal StringFunctionForwarderAlt(FSharpFunc<string, string> inner)
            {
                Inner = inner;
            }

            public override string Invoke(string value)
            {
                return Inner.Invoke(value);
            }
        }

        internal sealed class StringCurryBinderAlt : FSharpFunc<string, FSharpFunc<string, string>>
        {
            public FSharpFunc<string, FSharpFunc<string, string>> Function;

            internal StringCurryBinderAlt(FSharpFunc<string, FSharpFunc<string, string>> function)
            {
                Function = function;
            }

            public override FSharpFunc<string, string> Invoke(string value)
            {
                // The second argument is applied here; the returned forwarder holds the function
                // that still needs the third.
                FSharpFunc<string, string> applied = Function.Invoke(value);
                return new StringFunctionForwarderAlt(applied);
            }
        }

        internal sealed class StringCurryTripleBinder : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>
        {
            public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> Function;

            internal StringCurryTripleBinder(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> function)
            {
                Function = function;
            }

            public override FSharpFunc<string, FSharpFunc<string, string>> Invoke(string value)
            {
                // Each call builds new wrapper objects, so partial applications made with
                // different first arguments never share state.
                FSharpFunc<string, FSharpFunc<string, string>> applied = Function.Invoke(value);
                return new StringCurryBinderAlt(applied);
            }
        }
    }
}
