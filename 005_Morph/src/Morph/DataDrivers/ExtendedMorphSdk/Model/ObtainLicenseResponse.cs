/*
 * License result holding an encoded token, an assignment id and a non-nullable expiry time.
 */
using System;

namespace Morph.DataDrivers.ExtendedMorphSdk.Model;

public sealed class ObtainLicenseResponse
{
    public string EncodedToken { get; set; }

    public string AssignmentId { get; set; }

    public DateTime ExpiresAt { get; set; }
}
