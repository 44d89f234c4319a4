/*
 * Checks whether a licence text carries the hashes expected for a given crypto part and campaign
 * name. ParseSignatureHashes turns the text into a SignatureHashes pair, and VerifySignature
 * builds the expected pair from AccountId and compares the two using F# generic equality.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;

internal static partial class LicenseKeys2
{
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static global::System.Text.RegularExpressions.Regex KeyPattern { get { return global::Patterns.Pattern; } }

    internal static global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Engine.Licensing.SignatureHashes, string> ParseSignatureHashes(string str)
    {
        // Both required substrings must be present before the regex runs, and the null test comes
        // first so IndexOf is never called on null.
        if (str == null || str.IndexOf(global::StringLookup.LookupString(-1667717018)) == -1 || str.IndexOf(global::StringLookup.LookupString(-1667716729)) == -1)
        {
            return global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Engine.Licensing.SignatureHashes, string>.NewError(global::StringLookup.LookupString(-1667716630));
        }

        global::System.Text.RegularExpressions.Match licence_text_match = KeyPattern.Match(str);

        // A failed match returns the same error message as the pre-check, so callers cannot tell
        // which check rejected the text.
        return licence_text_match.Success ? global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Engine.Licensing.SignatureHashes, string>.NewOk(new global::Morph.Engine.Licensing.SignatureHashes(licence_text_match.Groups[global::StringLookup.LookupString(-1667716836)].Value, licence_text_match.Groups[global::StringLookup.LookupString(-1667716850)].Value))

            :

            global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Engine.Licensing.SignatureHashes, string>.NewError(global::StringLookup.LookupString(-1667716630));
    }

    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1, 1 })]
    internal static bool VerifySignature(string crypto_part, string campaign_name, string target_phrase)
    {
        global::AccountId account = global::AccountId.Create(crypto_part, campaign_name);

        var my_hashes = new global::Morph.Engine.Licensing.SignatureHashes(account.HashedDomain, account.HashedAccount);

        global::Microsoft.FSharp.Core.FSharpResult<global::Morph.Engine.Licensing.SignatureHashes, string> target_hashes_r = ParseSignatureHashes(target_phrase);

        // An Error result from parsing gives false rather than passing the message on.
        return target_hashes_r.IsOk ? target_hashes_r.ResultValue.Equals(my_hashes, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer) : false;
    }
}
