/*
 * Turns a license token request into an encoded token string. Four validation steps are handed to
 * RunValidation, which yields either the request paired with its signature hashes or an error. On
 * success, a token is built from the request, the hashes and one captured UTC timestamp, then
 * encoded. Validation errors and exceptions from building or encoding the token come back as Error
 * results.
 */
using System;
using Closures;
using Microsoft.FSharp.Core;
using Morph.Engine.Licensing;
using Morph.Server.FSLogic.Models.DynamicLicenses;

namespace Morph.Server.FSLogic.Services
{
    [Serializable]
    public class DynamicLicenseTokenIssuingService : IDynamicLicenseTokenIssuingService
    {
        public FSharpResult<IssueDynamiceLicenseTokenResponse, Exception> Issue(IssueDynamiceLicenseTokenRequest request)
        {
            // Captured once so that the validation step, the salt, both token time fields and the
            // response all use the same instant.
            DateTime timestamp = DateTime.UtcNow;

            FSharpFunc<IssueDynamiceLicenseTokenRequest, FSharpResult<IssueDynamiceLicenseTokenRequest, Exception>> validateRequest =
                new LicenseTimingValues.RequestTimeValidator(timestamp);
            FSharpFunc<IssueDynamiceLicenseTokenRequest, FSharpResult<Tuple<IssueDynamiceLicenseTokenRequest, Tuple<string, string>>, Exception>> extractIdentity =
                new LicenseTimingValues.RequestIdentityExtractor();
            FSharpFunc<Tuple<IssueDynamiceLicenseTokenRequest, Tuple<string, string>>, FSharpResult<IssueDynamiceLicenseTokenRequest, Exception>> validateIdentity =
                new LicenseTimingValues.RequestIdentityValidator();
            FSharpFunc<IssueDynamiceLicenseTokenRequest, FSharpResult<Tuple<IssueDynamiceLicenseTokenRequest, SignatureHashes>, Exception>> loadSignatureHashes =
                new LicenseTimingValues.SignatureHashLoader();

            // Per the declared types, an Ok value pairs the request with its hashes, and an Error
            // carries an Exception.
            FSharpResult<Tuple<IssueDynamiceLicenseTokenRequest, SignatureHashes>, Exception> validated =
                LicenseTimingValues.RunValidation(validateRequest, extractIdentity, validateIdentity, loadSignatureHashes, request);

            if (validated.Tag == FSharpResult<Tuple<IssueDynamiceLicenseTokenRequest, SignatureHashes>, Exception>.Tags.Ok)
            {
                SignatureHashes licenseInfoResult = validated.ResultValue.Item2;
                IssueDynamiceLicenseTokenRequest reqInfo = validated.ResultValue.Item1;
                FSharpResult<IssueDynamiceLicenseTokenResponse, Exception> result;
                try
                {
                    // Ticks elapsed since the installation signature's timestamp. For example, a
                    // signature stamped 5,000 ticks before now gives a salt of 5,000, and a
                    // signature stamped later than now gives a negative salt.
                    long initialSalt = timestamp.Ticks - reqInfo.InstallationSignature.Timestamp.Ticks;
                    var licenceToken = new Morph.Engine.Licensing.LicenseToken.LicenseToken(
                        reqInfo.InstallationSignature.Signature,
                        timestamp,
                        timestamp,
                        reqInfo.InstallationSignaturePayload,
                        initialSalt,
                        licenseInfoResult.DomainNameHash,
                        licenseInfoResult.AccountNameHash,
                        reqInfo.LicenseInfo.LicenseType,
                        reqInfo.Licensee.Name,
                        reqInfo.Licensee.Email,
                        "TordaNix Server",
                        reqInfo.LicenseInfo.ExpirationDate);
                    string licenceTokenString = LicensingModule.EncodeLicenseToken(licenceToken);
                    result = FSharpResult<IssueDynamiceLicenseTokenResponse, Exception>.NewOk(
                        new IssueDynamiceLicenseTokenResponse(licenceTokenString, Guid.NewGuid(), timestamp, reqInfo.InstallationSignaturePayload));
                }
                catch (Exception ex)
                {
                    result = FSharpResult<IssueDynamiceLicenseTokenResponse, Exception>.NewError(ex);
                }
                return result;
            }

            // A validation failure is passed on with its original exception, and no token is
            // built.
            return FSharpResult<IssueDynamiceLicenseTokenResponse, Exception>.NewError(validated.ErrorValue);
        }
    }
}
