/*
 * Fields sent to request a license: token version, signature, user and app identity, and the
 * client's clock.
 */
using System;

namespace Morph.DataDrivers.ExtendedMorphSdk.Model;

public sealed class ObtainLicenseRequest
{
    public int SupportedTokenVersion { get; set; }

    public string Signature { get; set; }

    public string UserName { get; set; }

    public string AppName { get; set; }

    public string AppVersion { get; set; }

    public DateTime ClientDateTime { get; set; }
}
