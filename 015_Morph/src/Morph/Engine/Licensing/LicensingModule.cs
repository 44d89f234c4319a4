/*
 * Exposes license-token encoding by passing the token to LicenseKeys.CreateLicenseKey and
 * returning its string.
 */
using System;
using Microsoft.FSharp.Core;

namespace Morph.Engine.Licensing
{
  public static partial class LicensingModule {
    public static string EncodeLicenseToken(Morph.Engine.Licensing.LicenseToken.LicenseToken licenseToken) => LicenseKeys.CreateLicenseKey(licenseToken);
  }
}
