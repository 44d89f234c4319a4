/*
 * Internal license request: an integer supported token version and five strings, namely signature,
 * user name, app name, app version and client date-time. ClientDateTime is plain text, so the
 * caller fixes its format.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
    [DataContract]
    internal sealed class ObtainLicenseRequestDto {
        [DataMember(Name = "supportedTokenVersion")]
        public int SupportedTokenVersion { get; set; }

        [DataMember(Name = "signature")]
        public string Signature { get; set; }

        [DataMember(Name = "userName")]
        public string UserName { get; set; }

        [DataMember(Name = "appName")]
        public string AppName { get; set; }

        [DataMember(Name = "appVersion")]
        public string AppVersion { get; set; }

        [DataMember(Name = "clientDateTime")]
        public string ClientDateTime { get; set; }
    }
}
