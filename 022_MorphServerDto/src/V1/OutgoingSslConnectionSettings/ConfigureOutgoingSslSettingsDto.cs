using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.OutgoingSslConnectionSettings
{
    /// <summary>
    /// The DTO to use for the Ssl connections.
    /// </summary>
    public sealed class ConfigureOutgoingSslSettingsDto
    {
        /// <summary>
        /// List of security protocols permitted to communicate with the services.
        /// </summary>
        [MaxLength(100)]
        [JsonProperty("permittedProtocols")]
        public SecurityProtocolTypeDto[] PermittedProtocols { get; set; }

        /// <summary>
        /// Controls the behaviour of the system in cases when remote services recognize the connections as untrusted.
        /// </summary>
        [JsonProperty("wrongCertificatesBehaviour")]
        public WrongCertificatesBehaviourDto WrongCertificatesBehaviour { get; set; }
        
        /// <summary>
        /// Contains list of certificates that whitelisted for each host.
        /// </summary>
        [JsonProperty("allowlist")]
        [MaxLength(1000)]
        public CertificatesAllowlistItemDto[] Allowlist { get; set; }
    }
}
