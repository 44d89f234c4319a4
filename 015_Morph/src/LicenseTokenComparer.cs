/*
 * Orders, hashes and tests license tokens field by field. The ordering methods check expiry, time
 * shift and the two signature strings first. They then fall through to CompareTokenFields for
 * license type, licensee name and email, issuer and pack expiry, returning the first nonzero
 * result. Hashing folds twelve fields, while equality checks nine fields, or ten when notBefore is
 * included.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;
using Morph.Engine.Licensing.LicenseToken;

/// <summary>
/// Structural comparison, equality and hashing of license tokens.
/// </summary>
internal static class LicenseTokenComparer
{
    internal static int CompareTokens(LicenseToken x, LicenseToken y, Unit unit)
    {
        return CompareTokenFields(x, y, unit);
    }

    internal static int CompareTokensExtended(LicenseToken x, LicenseToken y, Unit unit)
    {
        // Tokens with different expiry dates are ordered by expiry alone, and the later fields
        // only break ties.
        int result = DateTime.Compare(x.expires, y.expires);
        if (result != 0)
        {
            return result;
        }
        result = x.timeshift.CompareTo(y.timeshift);
        if (result != 0)
        {
            return result;
        }
        // Ordinal comparison orders strings by character code regardless of culture, and puts null
        // before any non-null string.
        result = string.CompareOrdinal(x.signatureDomain, y.signatureDomain);
        if (result != 0)
        {
            return result;
        }
        result = string.CompareOrdinal(x.signatureAccount, y.signatureAccount);
        if (result != 0)
        {
            return result;
        }
        return CompareTokens(x, y, null);
    }

    internal static int CompareTokenFields(LicenseToken x, LicenseToken y, Unit unit)
    {
        // License types are compared by their underlying integer values, so the enum's declared
        // numbering sets the order.
        int result = ((int)x.licenseType).CompareTo((int)y.licenseType);
        if (result != 0)
        {
            return result;
        }
        result = string.CompareOrdinal(x.licenseeName, y.licenseeName);
        if (result != 0)
        {
            return result;
        }
        result = string.CompareOrdinal(x.licenseeEmail, y.licenseeEmail);
        if (result != 0)
        {
            return result;
        }
        result = string.CompareOrdinal(x.issuedBy, y.issuedBy);
        if (result != 0)
        {
            return result;
        }
        return DateTime.Compare(x.packExpirationDate, y.packExpirationDate);
    }

    internal static int CompareTokensTail(LicenseToken x, LicenseToken y, int previous, Unit unit)
    {
        // A positive previous result is returned unchanged. Zero or a negative value lets the full
        // comparison run, and its result replaces that value.
        if (previous > 0)
        {
            return previous;
        }
        int result = DateTime.Compare(x.expires, y.expires);
        if (result != 0)
        {
            return result;
        }
        result = x.timeshift.CompareTo(y.timeshift);
        if (result != 0)
        {
            return result;
        }
        result = string.CompareOrdinal(x.signatureDomain, y.signatureDomain);
        if (result != 0)
        {
            return result;
        }
        result = string.CompareOrdinal(x.signatureAccount, y.signatureAccount);
        if (result != 0)
        {
            return result;
        }
        return CompareTokenFields(x, y, null);
    }

    internal static int TokenHashCode(IEqualityComparer comparer, LicenseToken token, Unit unit)
    {
        int hash = 0;
        hash = Combine(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comparer, token.packExpirationDate));
        hash = Combine(hash, StringHash(token.issuedBy));
        hash = Combine(hash, StringHash(token.licenseeEmail));
        hash = Combine(hash, StringHash(token.licenseeName));
        hash = Combine(hash, (int)token.licenseType);
        hash = Combine(hash, StringHash(token.signatureAccount));
        hash = Combine(hash, StringHash(token.signatureDomain));
        long timeshift = token.timeshift;
        // The 64-bit time shift is folded to 32 bits by XOR of its low and high halves; for
        // example, (1L << 32) + 5 gives 5 ^ 1 = 4.
        hash = Combine(hash, (int)timeshift ^ (int)(timeshift >> 32));
        hash = Combine(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comparer, token.expires));
        hash = Combine(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comparer, token.notBefore));
        hash = Combine(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comparer, token.issuedAt));
        hash = Combine(hash, token.version);
        return hash;
    }

    private static int Combine(int hash, int value)
    {
        // Mixes the running hash by shifting it left by 6 and right by 2, then adds the value and
        // a fixed constant, wrapping in the default unchecked context. From hash 0 and value 7 it
        // gives -1640531527 + 7 = -1640531520.
        return -1640531527 + (value + ((hash << 6) + (hash >> 2)));
    }

    private static int StringHash(string value)
    {
        // A null string contributes 0 instead of throwing.
        return value == null ? 0 : value.GetHashCode();
    }

    internal static bool EqualsTokenFields(LicenseToken x, LicenseToken y, Unit unit)
    {
        return DateTime.Equals(x.expires, y.expires)
            && x.timeshift == y.timeshift
            && string.Equals(x.signatureDomain, y.signatureDomain)
            && string.Equals(x.signatureAccount, y.signatureAccount)
            && x.licenseType == y.licenseType
            && string.Equals(x.licenseeName, y.licenseeName)
            && string.Equals(x.licenseeEmail, y.licenseeEmail)
            && string.Equals(x.issuedBy, y.issuedBy)
            && DateTime.Equals(x.packExpirationDate, y.packExpirationDate);
    }

    /// <summary>
    /// Adds notBefore to the nine fields compared by EqualsTokenFields, and checks it first.
    /// </summary>
    internal static bool EqualsTokenAllFields(LicenseToken x, LicenseToken y, Unit unit)
    {
        return DateTime.Equals(x.notBefore, y.notBefore)
            && EqualsTokenFields(x, y, unit);
    }
}
