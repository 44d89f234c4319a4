/*
 * Client SSL settings: permitted protocol names, a behaviour for wrong certificates, and a
 * certificate allowlist. All are plain strings or arrays, and none are validated here.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto;

[DataContract]
public class SslClientSettingsDto
{
    public SslClientSettingsDto()
    {
    }

    [DataMember(Name = "permittedProtocols")]
    public string[] PermittedProtocols { get; set; }

    [DataMember(Name = "wrongCertificatesBehaviour")]
    public string WrongCertificatesBehaviour { get; set; }

    [DataMember(Name = "allowlist")]
    public CertificatesAllowlistItemDto[] Allowlist { get; set; }

    /// <summary>
    /// String forms for entries of PermittedProtocols.
    /// </summary>
    public static class SecurityProtocolTypes
    {
        public const string Ssl30 = "ssl30";
        public const string Tls10 = "tls10";
        public const string Tls11 = "tls11";
    }

    /// <summary>
    /// String forms for WrongCertificatesBehaviour, written in camel case, such as permitAll.
    /// </summary>
    public static class WrongCertificatesBehaviourTypes
    {
        public const string Forbid = "forbid";
        public const string PermitAll = "permitAll";
        public const string PermitAllowlistOnly = "permitAllowlistOnly";
    }
}
