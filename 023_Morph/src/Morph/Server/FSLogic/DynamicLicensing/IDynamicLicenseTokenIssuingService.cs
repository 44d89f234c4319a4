/*
 * Issues a license token envelope synchronously and reports failure as an FSharpResult Error that
 * holds an Exception.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.DynamicLicensing;

namespace Morph.Server.FSLogic.DynamicLicensing;

public interface IDynamicLicenseTokenIssuingService
{
    FSharpResult<LicenseTokenEnvelope, System.Exception> Issue(IssueDynamiceLicenseTokenRequest request);
}
