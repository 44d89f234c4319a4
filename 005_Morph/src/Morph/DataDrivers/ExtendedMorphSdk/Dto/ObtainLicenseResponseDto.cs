/*
 * Internal license reply holding an encoded token, an assignment id and an expiry, all as unparsed
 * strings under camelCase keys.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
    [DataContract]
    internal sealed class ObtainLicenseResponseDto {
        [DataMember(Name = "encodedToken")]
        public string EncodedToken { get; set; }

        [DataMember(Name = "assignmentId")]
        public string AssignmentId { get; set; }

        [DataMember(Name = "expiresAt")]
        public string expiresAt { get; set; }
    }
}
