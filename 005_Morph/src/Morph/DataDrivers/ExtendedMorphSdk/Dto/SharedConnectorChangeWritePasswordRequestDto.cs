/*
 * Internal request carrying an old and a new password hash as strings; no hashing is done in this
 * type.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto {
    [DataContract]
    internal sealed class SharedConnectorChangeWritePasswordRequestDto {
        [DataMember(Name = "oldPasswordHash")]
        public string OldPasswordHash { get; set; }

        [DataMember(Name = "newPasswordHash")]
        public string NewPasswordHash { get; set; }
    }
}
