using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    /// <summary>
    /// Response of appending to a dataset.
    /// </summary>
    [DataContract]
    public class AppendDatasetResponseDto
    {
        /// <summary>
        /// Null when the reply has no warnings, since no default is set.
        /// </summary>
        [DataMember(Name = "warnings")]
        public string[] Warnings { get; set; }
    }
}
