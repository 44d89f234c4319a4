// The comparer that stood in Morph.Engine.cs beside the e-mail and SSH command code, moved here unchanged (the
// token error reads it; the rest of Morph.Engine.cs needs the e-mail actions and stays out of the build).
internal static class TokenErrorComparer
{
    /// <summary>
    /// Must agree with ErrorsEqual: values that are equal there must produce the same hash here.
    /// </summary>
    internal static int GetErrorHash(global::System.Collections.IEqualityComparer hashingComparer, global::Morph.Engine.Licensing.Types.TokenError error, global::Microsoft.FSharp.Core.Unit unit)
    {
        var hash = 0;

        switch (error.Tag)
        {
            // Each case seeds the hash with its own tag, so two different error kinds wrapping the
            // same exception still hash apart. For tag 1 the shift term is (1 << 6) + (1 >> 2) =
            // 64 + 0, giving constant + exceptionHash + 64.
            case 1: { global::Morph.Engine.Licensing.Types.TokenError.ConnectionError connectionError = (global::Morph.Engine.Licensing.Types.TokenError.ConnectionError)error; hash = 1; hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.Exception>(hashingComparer, connectionError.connectionException) + ((hash << 6) + (hash >> 2))); return hash; }

            case 2: { global::Morph.Engine.Licensing.Types.TokenError.ServerError serverError = (global::Morph.Engine.Licensing.Types.TokenError.ServerError)error; hash = 2; hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.Exception>(hashingComparer, serverError.serverException) + ((hash << 6) + (hash >> 2))); return hash; }

            case 3:
            {
                global::Morph.Engine.Licensing.Types.TokenError.TokenObtainigError obtainingError = (global::Morph.Engine.Licensing.Types.TokenError.TokenObtainigError)error;
                hash = 3;
                global::System.Tuple<global::System.Exception, string> info = obtainingError.tokenObtainingInfo;
                int exceptionHash = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.Exception>(hashingComparer, info.Item1);
                int messageHash = info.Item2 == null ? 0 : info.Item2.GetHashCode();
                // The exception and message hashes are combined as exceptionHash * 33 xor
                // messageHash. With tag 3 the shift term is (3 << 6) + (3 >> 2) = 192 + 0. A null
                // message counts as 0 and does not throw.
                hash = -1640531527 + ((((exceptionHash << 5) + exceptionHash) ^ messageHash) + ((hash << 6) + (hash >> 2)));
                return hash;
            }

            case 4: { global::Morph.Engine.Licensing.Types.TokenError.Malformed malformedError = (global::Morph.Engine.Licensing.Types.TokenError.Malformed)error; hash = 4; hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.Exception>(hashingComparer, malformedError.malformedException) + ((hash << 6) + (hash >> 2))); return hash; }

            // Tags without a payload, tag 0 or anything above 4, hash to the bare tag value. This
            // matches ErrorsEqual, which treats any two of them with the same tag as equal.
            default: return error.tagValue;
        }
    }

    internal static bool ErrorsEqual(global::Morph.Engine.Licensing.Types.TokenError first, global::Morph.Engine.Licensing.Types.TokenError second, global::System.Collections.IEqualityComparer hashingComparer, global::Microsoft.FSharp.Core.Unit unit)
    {
        // Errors of different kinds are never equal. Only after the tags match is it valid to cast
        // both values to the same case.
        if (first.tagValue == second.tagValue)
        {
            switch (first.Tag)
            {
                case 1: { global::Morph.Engine.Licensing.Types.TokenError.ConnectionError firstError = (global::Morph.Engine.Licensing.Types.TokenError.ConnectionError)first; global::Morph.Engine.Licensing.Types.TokenError.ConnectionError secondError = (global::Morph.Engine.Licensing.Types.TokenError.ConnectionError)second; return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::System.Exception>(hashingComparer, firstError.connectionException, secondError.connectionException); }

                case 2: { global::Morph.Engine.Licensing.Types.TokenError.ServerError firstError = (global::Morph.Engine.Licensing.Types.TokenError.ServerError)first; global::Morph.Engine.Licensing.Types.TokenError.ServerError secondError = (global::Morph.Engine.Licensing.Types.TokenError.ServerError)second; return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::System.Exception>(hashingComparer, firstError.serverException, secondError.serverException); }

                // The message is compared with the static String.Equals, which is ordinal and
                // accepts nulls on either side, matching the null-as-0 rule in GetErrorHash.
                case 3: { global::Morph.Engine.Licensing.Types.TokenError.TokenObtainigError firstError = (global::Morph.Engine.Licensing.Types.TokenError.TokenObtainigError)first; global::Morph.Engine.Licensing.Types.TokenError.TokenObtainigError secondError = (global::Morph.Engine.Licensing.Types.TokenError.TokenObtainigError)second; return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::System.Exception>(hashingComparer, firstError.tokenObtainingInfo.Item1, secondError.tokenObtainingInfo.Item1) && global::System.String.Equals(firstError.tokenObtainingInfo.Item2, secondError.tokenObtainingInfo.Item2); }

                case 4: { global::Morph.Engine.Licensing.Types.TokenError.Malformed firstError = (global::Morph.Engine.Licensing.Types.TokenError.Malformed)first; global::Morph.Engine.Licensing.Types.TokenError.Malformed secondError = (global::Morph.Engine.Licensing.Types.TokenError.Malformed)second; return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::System.Exception>(hashingComparer, firstError.malformedException, secondError.malformedException); }

                // Same-tag errors without a payload are always equal.
                default: return true;
            }
        }

        else return false;
    }
}
