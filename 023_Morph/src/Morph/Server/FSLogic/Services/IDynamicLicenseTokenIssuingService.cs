/*
 * Contract for issuing a dynamic license token, with failure carried as an Exception in an F#
 * result.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.DynamicLicenses;

namespace Morph.Server.FSLogic.Services {
  public interface IDynamicLicenseTokenIssuingService {
    FSharpResult<IssueDynamiceLicenseTokenResponse, Exception> Issue(IssueDynamiceLicenseTokenRequest request);
  }
}
