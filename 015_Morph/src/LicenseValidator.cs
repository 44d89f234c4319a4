/*
 * Checks a license token against a desktop environment and, if it passes, builds a professional
 * license result. ValidateLicenseToken lets only desktop environments through to
 * ValidateDesktopToken. That method first checks the token's signature account and domain against
 * the environment's account, then checks the token's validity window against the current UTC time,
 * and returns the first failure as a validation error.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.FSContracts.LicensingTypes;
using Morph.Engine.Licensing.Types;
using LicenseToken = Morph.Engine.Licensing.LicenseToken.LicenseToken;

internal static class LicenseValidator
{
    /// <summary>
    /// A match on either pairing is enough: the onprem account with the account field, or the
    /// online account with the tenant, each compared by ordinal string equality.
    /// </summary>
    internal static bool IsLicenseMatch(DesktopEnvironmentInfo s, LicenseToken t)
    {
        AccountId env = AccountId.From(s.AccountName, s.DomainName);

        bool a = string.Equals(t.signatureAccount, env.onprem)
                 && string.Equals(t.signatureDomain, env.account);

        bool b = string.Equals(t.signatureAccount, env.online)
                 && string.Equals(t.signatureDomain, env.tenant);

        return a || b;
    }

    internal static CustomerInfo CreateCustomerInfo(string licenseeName, string licenseeEmail)
    {
        // Customers built here always have an empty first field and a true flag.
        return new CustomerInfo(string.Empty, licenseeName, licenseeEmail, true);
    }

    internal static LicenseResult CreateProfessionalLicense(string licenseeName, string licenseeEmail, DateTime packExpirationDate)
    {
        LicenseFeatures defaultFeatures = new LicenseFeatures(true, true, true, true, true, true, true, null);

        LicenseInfo xp = new LicenseInfo(
            CreateCustomerInfo(licenseeName, licenseeEmail),
            LicenseDetails.NewProfessional(packExpirationDate),
            new LicensePublicFeatures(true, defaultFeatures.Flags),
            false);
        return LicenseResult.Create(xp, defaultFeatures);
    }

    internal static LicenseResult ValidateDesktopToken(EnvironmentInfo k, LicenseToken t, Unit parameters)
    {
        DesktopEnvironmentInfo s = ((EnvironmentInfo.Desktop)k).Item;
        CustomerInfo customerInfo = CreateCustomerInfo(t.licenseeName, t.licenseeEmail);

        // Both bounds are moved back by the token's timeshift in ticks; a timeshift of 600,000,000
        // ticks (one minute) makes a token expiring at 12:00 count as expired from 11:59.
        DateTime boundedStartTime = t.notBefore.AddTicks(-t.timeshift);
        DateTime boundedExpireTime = t.expires.AddTicks(-t.timeshift);

        // This test is to make sure that user is licensed on a given system.
        if (!IsLicenseMatch(s, t))
        {
            return LicenseResult.Create(LicenseError.NewLicenseValidationError(ValidationError.AccountMissing, customerInfo, null));
        }

        // Test 1.
        if (DateTime.Compare(boundedStartTime, DateTime.UtcNow) > 0)
        {
            return LicenseResult.Create(LicenseError.NewLicenseValidationError(ValidationError.TokenNotStarted, customerInfo, null));
        }

        // Test 2.
        if (DateTime.Compare(boundedExpireTime, DateTime.UtcNow) < 0)
        {
            return LicenseResult.Create(LicenseError.NewLicenseValidationError(ValidationError.TokenExpired, customerInfo, null));
        }

        // The pack expiration date is carried into the license unchecked.
        return CreateProfessionalLicense(t.licenseeName, t.licenseeEmail, t.packExpirationDate);
    }

    internal static LicenseResult ValidateLicenseToken(EnvironmentInfo k, LicenseToken t)
    {
        // Any environment that is not desktop gets an internal error, since the cast in
        // ValidateDesktopToken would throw for it.
        if (k is EnvironmentInfo.Server || !(k is EnvironmentInfo.Desktop))
        {
            return LicenseResult.Create(LicenseError.NewLicenseInternalError(new Exception(StringLookup.LookupString(-1667712534))));
        }
        return ValidateDesktopToken(k, t, null);
    }
}
