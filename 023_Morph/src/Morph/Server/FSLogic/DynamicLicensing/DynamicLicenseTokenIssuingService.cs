/*
 * Issues a license token: the request is first prepared with the current UTC time into a checked
 * request plus signature hashes. A token is then built from the request, the hashes and the
 * initiator details, and wrapped in an envelope with a fresh id. Failures come back as an Error
 * result instead of being thrown.
 */
using System;
using Microsoft.FSharp.Core;
using App.Connectors;

using Morph.Server.FSLogic.Models.DynamicLicensing;

namespace Morph.Server.FSLogic.DynamicLicensing;

[Serializable]
public class DynamicLicenseTokenIssuingService : IDynamicLicenseTokenIssuingService{
  public FSharpResult<LicenseTokenEnvelope, Exception> Issue(IssueDynamiceLicenseTokenRequest request){
    DateTime now = DateTime.UtcNow;
    FSharpResult<Tuple<IssueDynamiceLicenseTokenRequest, Morph.Engine.Licensing.SignatureHashes>, Exception> _hashResult = LicenseRequestPreparer.Prepare(now, request);
    // A preparation error is passed through unchanged and no token is built.
    if (_hashResult.IsError){
      return FSharpResult<LicenseTokenEnvelope, Exception>.NewError(_hashResult.ErrorValue);
    }
    var hashes = _hashResult.ResultValue.Item2;
    var requestValue = _hashResult.ResultValue.Item1;
    FSharpResult<LicenseTokenEnvelope, Exception> result;
    try{
      int tmpMatchRes;
      long activatedSeconds;
      if (requestValue.obtainLicense.initiator is ObtainLicenseInitiator.Desktop){
        var details = ((ObtainLicenseInitiator.Desktop)requestValue.obtainLicense.initiator)._details;
        // This is a difference in ticks (100-nanosecond units); for example, an activation one
        // second before now gives 10,000,000.
        activatedSeconds = now.Ticks - details.activatedAt.Ticks;
      }
      else{
        activatedSeconds = 0L;
      }
      if (requestValue.obtainLicense.initiator.IsSystemInternal){
        tmpMatchRes = 1;
      }
      else{
        // An initiator that is neither SystemInternal nor Desktop makes this cast throw, which the
        // catch below turns into an Error.
        var details = ((ObtainLicenseInitiator.Desktop)requestValue.obtainLicense.initiator)._details;
        tmpMatchRes = details.agentRestrictedLicense;
      }
      var licenseToken = new Morph.Engine.Licensing.LicenseToken.LicenseToken(tmpMatchRes, now, now, requestValue.createdAt, activatedSeconds, hashes.DomainNameHash, hashes.AccountNameHash, requestValue.license.LicenseType, requestValue.licensee.Name, requestValue.licensee.Email, "TordaNix Hub", requestValue.license.ExpirationDate);
      result = FSharpResult<LicenseTokenEnvelope, Exception>.NewOk(new LicenseTokenEnvelope(licenseToken, Guid.NewGuid(), now, requestValue.createdAt));
    }
    catch (Exception exn){
      // Exceptions wrapped by the runtime are unwrapped, so the caller gets the inner one.
      var wrappedException = exn is System.Runtime.CompilerServices.RuntimeWrappedException ? ((System.Runtime.CompilerServices.RuntimeWrappedException)exn).WrappedException : exn;
      var err = (Exception)wrappedException;
      result = FSharpResult<LicenseTokenEnvelope, Exception>.NewError(err);
    }
    return result;
  }
}
