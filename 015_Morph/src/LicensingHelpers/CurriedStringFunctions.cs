/*
 * Wraps F# curried functions and license lookups as FSharpFunc objects so they can be passed where
 * F# function values are expected. CurriedStringComposer applies its captured two-argument
 * function to the first string and wraps the partial result in a CurriedStringAdapter, which
 * forwards the second string. The lookup classes each capture a ClientAppFeatureLicense in a field
 * set by the constructor and forward their argument to one of its lookup methods, with
 * LicenseTupleFeatureCheck unpacking a three-item tuple first.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Engine.Licensing.FeatureToken;
using Morph.Engine.Licensing.LicenseToken;

namespace LicensingHelpers
{
    internal static partial class CurriedStringFunctions
    {
        /// <summary>
        /// Calling Invoke(a) and then Invoke(b) on the returned value gives the same string as
        /// FirstFunction applied to a and b; the only change is that the partial function gets
        /// wrapped.
        /// </summary>
        internal sealed class CurriedStringComposer : FSharpFunc<string, FSharpFunc<string, string>>
        {
            public FSharpFunc<string, FSharpFunc<string, string>> FirstFunction;

            internal CurriedStringComposer(FSharpFunc<string, FSharpFunc<string, string>> firstFunction)
            {
                FirstFunction = firstFunction;
            }

            public override FSharpFunc<string, string> Invoke(string value)
            {
                // The first function is applied at once, so any work or exception it has for the
                // first argument happens before the second argument is known.
                FSharpFunc<string, string> next = FirstFunction.Invoke(value);
                return new CurriedStringAdapter(next);
            }
        }

        internal sealed class CurriedStringAdapter : FSharpFunc<string, string>
        {
            public FSharpFunc<string, string> SecondFunction;

            internal CurriedStringAdapter(FSharpFunc<string, string> secondFunction)
            {
                SecondFunction = secondFunction;
            }

            public override string Invoke(string value)
            {
                return SecondFunction.Invoke(value);
            }
        }

        internal sealed class ClientFeatureLookup : FSharpFunc<string, FSharpOption<string>>
        {
            public ClientAppFeatureLicense license;

            internal ClientFeatureLookup(ClientAppFeatureLicense license)
            {
                this.license = license;
            }

            /// <summary>
            /// The FSharpOption result is null when the license has no match, because that is how
            /// F# None looks from C#.
            /// </summary>
            public override FSharpOption<string> Invoke(string value)
            {
                return license.LookupFeature(value);
            }
        }

        internal sealed class ClientFeatureTokenLookup : FSharpFunc<string, FSharpOption<Tuple<LicenseToken, string, string>>>
        {
            public ClientAppFeatureLicense license;

            internal ClientFeatureTokenLookup(ClientAppFeatureLicense license)
            {
                this.license = license;
            }

            /// <summary>
            /// Returns the found token and two strings as one tuple option, the same tuple shape
            /// that LicenseTupleFeatureCheck takes as input.
            /// </summary>
            public override FSharpOption<Tuple<LicenseToken, string, string>> Invoke(string value)
            {
                return license.LookupFeatureToken(value);
            }
        }

        internal sealed partial class LicenseTokenTupleFunction : FSharpFunc<Tuple<LicenseToken, string, string>, FSharpOption<Tuple<LicenseToken, string, string>>>
        {
            public ClientAppFeatureLicense license;

            internal LicenseTokenTupleFunction(ClientAppFeatureLicense license)
            {
                this.license = license;
            }
        }

        internal sealed class LicenseTupleFeatureCheck : FSharpFunc<Tuple<LicenseToken, string, string>, FSharpOption<string>>
        {
            public ClientAppFeatureLicense license;

            internal LicenseTupleFeatureCheck(ClientAppFeatureLicense license)
            {
                this.license = license;
            }

            public override FSharpOption<string> Invoke(Tuple<LicenseToken, string, string> value)
            {
                // Spreads the tuple into the three-argument LookupFeature overload in item order,
                // token first; a null tuple throws NullReferenceException here on Item1.
                LicenseToken token = value.Item1;
                string first = value.Item2;
                string second = value.Item3;
                return license.LookupFeature(token, first, second);
            }
        }
    }
}
