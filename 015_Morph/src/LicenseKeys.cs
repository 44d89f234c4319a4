/*
 * Turns a version-1 license token into a key string. ComputeLicenseHash renders eleven token
 * fields as text, with dates as tick counts, joins them with a looked-up separator and appends a
 * MurMurHash3 of that payload. CreateLicenseKey encrypts the result with StringProtector and
 * prefixes the version, a looked-up string and the Base64 entropy.
 */
using System;
using System.Linq;
using Morph.CSContracts.Util;
using Morph.DataServices;
using LicenseToken = Morph.Engine.Licensing.LicenseToken.LicenseToken;

internal static class LicenseKeys
{
    internal static string ComputeLicenseHash(LicenseToken token)
    {
        string[] parts = new string[11];
        parts[0] = token.issuedAt.Ticks.ToString();
        parts[1] = token.notBefore.Ticks.ToString();
        parts[2] = token.expires.Ticks.ToString();
        parts[3] = token.timeshift.ToString();
        parts[4] = token.signatureDomain;
        parts[5] = token.signatureAccount;
        parts[6] = token.licenseType.ToString();
        parts[7] = token.licenseeName.ToString();
        parts[8] = token.licenseeEmail.ToString();
        parts[9] = token.issuedBy.ToString();
        parts[10] = token.packExpirationDate.Ticks.ToString();

        // Newlines become spaces so no field carries a line break into the joined payload.
        string[] sanitized = parts.Select(part => part.Replace('\n', ' ')).ToArray();
        string separator = StringLookup.LookupString(-1667711762);
        string payload = string.Join(separator, sanitized);
        MurMurHash3 hasher = new MurMurHash3();
        // The hash is computed over the payload alone and appended after one more separator.
        return payload + separator + hasher.ComputeHash(payload);
    }

    internal static string CreateLicenseKey(LicenseToken token)
    {
        // Any version other than 1 throws before anything is hashed.
        if (token.version != 1)
        {
            throw new Exception(StringLookup.LookupString(-1667712556));
        }

        string licenseHash = ComputeLicenseHash(token);
        (string protectedText, byte[] entropy) = StringProtector.Encrypt(licenseHash, 32);
        // The key reads as version, looked-up string, Base64 entropy, then protected text.
        return token.version.ToString() + StringLookup.LookupString(-1667705157) + Convert.ToBase64String(entropy) + protectedText;
    }
}
