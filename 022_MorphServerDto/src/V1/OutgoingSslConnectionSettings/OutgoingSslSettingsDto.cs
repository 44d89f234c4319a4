using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Morph.Server.Dto.V1.OutgoingSslConnectionSettings
{
    /// <summary>
    /// Read-side shape of the SSL settings. Unlike the configure request, it has no MaxLength
    /// limits. WrongCertificatesBehaviour is written as a camelCase string rather than a number.
    /// </summary>
    public sealed class OutgoingSslSettingsDto
    {
        /// <summary>
        /// List of security protocols permitted to communicate with the services.
        /// </summary>
        [JsonProperty("permittedProtocols")]
        public SecurityProtocolTypeDto[] PermittedProtocols { get; set; }

        /// <summary>
        /// Controls the behaviour of the system in cases when remote services recognize the connections as untrusted.
        /// </summary>
        [JsonProperty("wrongCertificatesBehaviour")]
        [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
        public WrongCertificatesBehaviourDto WrongCertificatesBehaviour { get; set; }
        
        /// <summary>
        /// List of certificates whitelisted for the specific host.
        /// </summary>
        [JsonProperty("allowlist")]
        public CertificatesAllowlistItemDto[] Allowlist { get; set; }
    }
}
