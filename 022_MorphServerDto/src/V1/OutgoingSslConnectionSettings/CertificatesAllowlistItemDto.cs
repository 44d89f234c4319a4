using System.Collections.Generic;
using Morph.CSContracts.Network;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.Dto.V1.OutgoingSslConnectionSettings
{
    /// <summary>
    /// Part of the OutgoingSslConnectionSettings entity. Defines whitelisted certificates.
    /// </summary>
    public sealed class CertificatesAllowlistItemDto : IValidatableObject
    {
        /// <summary>
        /// Host to whitelist certificate for. This should be a fully qualified domain name. 
        /// </summary>
        [JsonProperty("host")]
        public string Host { get; set; }
        
        /// <summary>
        /// Sha-256 fingerprint of a whitelisted certificate.
        /// </summary>
        [JsonProperty("fingerprint")]
        public string Fingerprint { get; set; }

        /// <summary>
        /// Both checks always run, so one item can report a host error and a fingerprint error
        /// together. The member names match the JSON property names, so the errors point at the
        /// fields the client sent.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (!SslCertificatesWhitelistValidatorsInternal.IsHostValid(Host, out var hostErrorMessage))
            {
                yield return new ValidationResult(hostErrorMessage, new[] { "host" });
            }
            
            if (!SslCertificatesWhitelistValidatorsInternal.IsFingerprintValid(Fingerprint, out var fingerprintErrorMessage))
            {
                yield return new ValidationResult(fingerprintErrorMessage, new[] { "fingerprint" });
            }
        }
    }
}
