/*
 * Internal license preview reply: expiry, pack expiration date, licensee name and licensee email,
 * all strings, so any date parsing happens outside this type.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
    [DataContract]
    internal sealed class PreviewLicenseResponseDto {
        [DataMember(Name = "expiresAt")]
        public string ExpiresAt { get; set; }

        [DataMember(Name = "packExpirationDate")]
        public string PackExpirationDate { get; set; }

        [DataMember(Name = "licenseeName")]
        public string LicenseeName { get; set; }

        [DataMember(Name = "licenseeEmail")]
        public string LicenseeEmail { get; set; }
    }
}
