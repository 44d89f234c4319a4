using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    /// <summary>
    /// Contains member variables for an upload context sample
    /// </summary>
    [DataContract]
    public class FileUploadContextDto
    {

        /// <summary>
        /// Upload context identifier
        /// </summary>
        [DataMember(Name = "id")]
        public string Id { get; set; }

        /// <summary>
        /// The date until which the files upload has to be finished otherwise context will be deleted
        /// </summary>
        [DataMember(Name = "expiresAt")]
        public string ExpiresAt { get; set; }

        /// <summary>
        /// Current upload status of the context
        /// </summary>
        [DataMember(Name = "status")]
        public string Status { get; set; }

        /// <summary>
        /// Collection reports about the files are about the be uploaded
        /// </summary>
        [DataMember(Name = "slots")]
        public List<FileUploadSlotDto> Slots { get; set; } = new List<FileUploadSlotDto>();

    }
}
