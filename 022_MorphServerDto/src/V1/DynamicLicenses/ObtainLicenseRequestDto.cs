/*
 * Request for a dynamic license token: the client states its user, app name, app version,
 * supported token version and signature, plus its local clock time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.DynamicLicenses
{
    public sealed class ObtainLicenseRequestDto : IValidatableObject
    {
        [Required]
        public int SupportedTokenVersion { get; set; }

        [Required]
        public string Signature { get; set; }

        [Required]
        public string UserName { get; set; }

        [Required]
        public string AppName { get; set; }

        [Required]
        public string AppVersion { get; set; }

        public DateTime ClientDateTime { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Version.TryParse needs two to four dot-separated numeric parts, so "5.1" passes
            // while "5" or null fails; the error is tied to the name "appVersion" rather than to
            // nameof.
            if (!Version.TryParse(AppVersion, out _))
            {
                yield return new ValidationResult($"Wrong AppVersion value", new[] { "appVersion" });
            }
        }
    }
}
