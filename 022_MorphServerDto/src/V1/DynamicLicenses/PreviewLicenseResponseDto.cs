/*
 * Preview of a license: its expiry, the pack expiration date, and the licensee's name and email.
 */
using System;

namespace Morph.Server.Dto.V1.DynamicLicenses
{
    public sealed class PreviewLicenseResponseDto
    {
        public DateTime ExpiresAt { get; set; }

        public DateTime PackExpirationDate { get; set; }

        public string LicenseeName { get; set; }

        public string LicenseeEmail { get; set; }
    }
}
