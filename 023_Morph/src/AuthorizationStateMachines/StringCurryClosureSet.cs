/*
 * Wrappers that apply curried string functions one argument at a time. StringCurryTripleBinderAlt
 * applies its three-argument function to the first string and wraps the partial result in
 * StringCurryBinderFourth. That binder applies the second string and wraps the rest in
 * StringFunctionForwarderFourth, whose Invoke passes the third string to the underlying function.
 * The Third pair follows the same pattern for two-argument functions. No wrapper alters a value:
 * the final string is exactly what the wrapped function returns.
 */
using Microsoft.FSharp.Core;

namespace AuthorizationStateMachines
{
    internal static class StringCurryClosureSet
    {
        internal sealed class StringFunctionForwarderThird : FSharpFunc<string, string>
        {
            /// <summary>
            /// A function that has already received its earlier arguments and is waiting for the
            /// last one.
            /// </summary>
            public FSharpFunc<string, string> Inner;

            internal StringFunctionForwarderThird(FSharpFunc<string, string> inner)
            {
                Inner = inner;
            }

            public override string Invoke(string value)
            {
                // Pure pass-through: exceptions and results from Inner reach the caller unchanged.
                return Inner.Invoke(value);
            }
        }

        internal sealed class StringCurryBinderThird : FSharpFunc<string, FSharpFunc<string, string>>
        {
            public FSharpFunc<string, FSharpFunc<string, string>> Function;

            internal StringCurryBinderThird(FSharpFunc<string, FSharpFunc<string, string>> function)
            {
                Function = function;
            }

            public override FSharpFunc<string, string> Invoke(string value)
            {
                // The argument is applied immediately, so any work Function does on its first
                // argument happens here, not when the returned forwarder runs.
                FSharpFunc<string, string> applied = Function.Invoke(value);
                return new StringFunctionForwarderThird(applied);
            }
        }

        internal sealed class StringFunctionForwarderFourth : FSharpFunc<string, string>
        {
            public FSharpFunc<string, string> Inner;

            internal StringFunctionForwarderFourth(FSharpFunc<string, string> inner)
            {
                Inner = inner;
            }

            public override string Invoke(string value)
            {
                return Inner.Invoke(value);
            }
        }

        internal sealed class StringCurryBinderFourth : FSharpFunc<string, FSharpFunc<string, string>>
        {
            public FSharpFunc<string, FSharpFunc<string, string>> Function;

            internal StringCurryBinderFourth(FSharpFunc<string, FSharpFunc<string, string>> function)
            {
                Function = function;
            }

            public override FSharpFunc<string, string> Invoke(string value)
            {
                // The second argument is applied now; the forwarder keeps the function that still
                // waits for the third.
                FSharpFunc<string, string> applied = Function.Invoke(value);
                return new StringFunctionForwarderFourth(applied);
            }
        }

        internal sealed class StringCurryTripleBinderAlt : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>
        {
            public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> Function;

            internal StringCurryTripleBinderAlt(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> function)
            {
                Function = function;
            }

            public override FSharpFunc<string, FSharpFunc<string, string>> Invoke(string value)
            {
                FSharpFunc<string, FSharpFunc<string, string>> applied = Function.Invoke(value);
                // Example: with f a b c = a + b + c, calling Invoke with "x", then "y", then "z"
                // yields "xyz" through StringCurryBinderFourth and StringFunctionForwarderFourth.
                return new StringCurryBinderFourth(applied);
            }
        }
    }
}
