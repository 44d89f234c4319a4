/*
 * Turns a license token string into a LicenseToken and reports any failure as an error result
 * instead of throwing. TryParseLicenseToken splits a version number from an encoded body. It then
 * decrypts the body, using bytes decoded from the body's first 44 characters, and passes the
 * plaintext to ParseLicenseToken. That method splits the plaintext into parts, checks the trailing
 * checksum with VerifyChecksum and builds the token.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.Engine.Licensing.Types;
using LicenseToken = Morph.Engine.Licensing.LicenseToken;

[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
internal static class LicenseParser
{
    internal static void VerifyChecksum(string[] parts)
    {
        // Hashes every part except the last, joined with the same separator used for splitting,
        // and requires an exact match with the last part.
        string hash = new MurMurHash3().ComputeHash(string.Join(StringLookup.LookupString(-1667711762), parts, 0, parts.Length - 1));
        if (!string.Equals(hash, parts[parts.Length - 1]))
            throw new Exception(StringLookup.LookupString(-1667712615));
    }

    internal static LicenseToken.LicenseToken ParseLicenseToken(int version, string payload)
    {
        // Only version 1 is accepted; a payload with too few parts gets the same error text.
        if (version != 1)
            throw new Exception(StringLookup.LookupString(-1667712578));

        // Empty entries are dropped before the count check, so repeated separators do not create
        // empty parts.
        string[] strArray = payload.Split(new string[1]
        {
            StringLookup.LookupString(-1667711762)
        }, StringSplitOptions.RemoveEmptyEntries);
        // At least 12 parts are needed: indexes 0 to 10 feed the token, and the last part, index
        // 11 when there are exactly 12, is the checksum.
        if (strArray.Length < 12)
            throw new Exception(StringLookup.LookupString(-1667712578));

        VerifyChecksum(strArray);
        // Dates are stored as tick counts; a non-numeric part makes long.Parse throw, and the
        // caller turns that into an error result.
        LicenseToken.LicenseToken licenseToken = new LicenseToken.LicenseToken(version, new DateTime(long.Parse(strArray[0])), new DateTime(long.Parse(strArray[1])), new DateTime(long.Parse(strArray[2])), long.Parse(strArray[3]), strArray[4], strArray[5], EnumUtil.GetEnumFromName<DynamicLicenseType>(strArray[6]), strArray[7], strArray[8], strArray[9], new DateTime(long.Parse(strArray[10])));

        return licenseToken;
    }

    internal static FSharpResult<LicenseToken.LicenseToken, Exception> TryParseLicenseToken(string token)
    {
        try
        {
            string[] strArray = token.Split('.');

            // Exactly one '.' must separate the version number from the body.
            if (strArray.Length != 2)
                throw new Exception(StringLookup.LookupString(-1667712615));

            int integer = int.Parse(strArray[0]);
            string base64 = strArray[1];
            // A body shorter than 44 characters makes Substring throw, which ends up as an error
            // result.
            byte[] randomBytes = System.Convert.FromBase64String(base64.Substring(0, 44));
            string str = base64.Substring(44);

            string identifier = StringProtector.Decrypt(str, randomBytes);
            return FSharpResult<LicenseToken.LicenseToken, Exception>.NewOk(ParseLicenseToken(integer, identifier));
        }
        catch (Exception e)
        {
            // Every exception raised along the way, from parsing, decoding, decrypting or checksum
            // checks, is returned as the Error case.
            return FSharpResult<LicenseToken.LicenseToken, Exception>.NewError(e);
        }
    }
}
