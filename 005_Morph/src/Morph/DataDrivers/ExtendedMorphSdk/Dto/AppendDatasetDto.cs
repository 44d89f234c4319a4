using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    /// <summary>
    /// Options for appending to a dataset.
    /// </summary>
    [DataContract]
    public class AppendDatasetDto
    {
        /// <summary>
        /// A free string, sent to the server unchecked.
        /// </summary>
        [DataMember(Name = "appendMode")]
        public string AppendMode { get; set; }

        [DataMember(Name = "encryptionMode")]
        public EncryptionModeDto EncryptionMode { get; set; }
    }
}
