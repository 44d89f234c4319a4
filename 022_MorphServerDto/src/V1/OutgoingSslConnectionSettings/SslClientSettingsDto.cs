using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Morph.Server.Dto.V1.OutgoingSslConnectionSettings
{
    /// <summary>
    /// Same members and JSON names as OutgoingSslSettingsDto. WrongCertificatesBehaviour is
    /// serialized as a camelCase enum name, so a client must send matching text.
    /// </summary>
    public sealed class SslClientSettingsDto
    {
        /// <summary>
        /// List of security protocols permitted to communicate with the remote service.
        /// By default, the shell will respect the server settings and will use all supported protocols. 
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
