/*
 * License preview with two required dates and an optional licensee name and email.
 */
using System;

namespace Morph.DataDrivers.ExtendedMorphSdk.Model;

public sealed class PreviewLicenseResponse
{
    public DateTime ExpiresAt { get; set; }

    public DateTime PackExpirationDate { get; set; }

    public string? LicenseeName { get; set; }

    public string? LicenseeEmail { get; set; }
}
