/*
 * Issued license: the encoded token, its assignment identifier and its expiry time.
 */
using System;

namespace Morph.Server.Dto.V1.DynamicLicenses
{
    public sealed class ObtainLicenseResponseDto
    {
        public string EncodedToken { get; set; }

        public Guid AssignmentId { get; set; }

        public DateTime ExpiresAt { get; set; }
    }
}
