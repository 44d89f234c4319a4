using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    /// <summary>
    /// Initiation parameters of authentication via device.
    /// </summary>
    [DataContract]
    public class DeviceAuthInitiationDto
    {
        /// <summary>
        /// Identifier of actual IdP that is enabled in device Configuration Settings
        /// @example "display name of IdP"
        /// </summary>
        [DataMember(Name = "idPId")]
        public string IdPId { get; set; }

        /// <summary>
        /// Indicates whether authentication session is preserved in device system VAULT or not
        /// </summary>
        [DataMember(Name = "keepSignedIn")]
        public bool KeepSignedIn { get; set; }
    }
}
