using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    /// <summary>
    /// DTO. Contains structure for server API call
    /// (get_parquet_url for example).
    /// </summary>
    [DataContract]
    public class EncryptionModeDto
    {
        /// <summary>
        /// Password for encryption
        /// </summary>
        [DataMember(Name = "encryptionPassword")]
        public string EncryptionPassword { get; set; }

        /// <summary>
        /// Names of the columns which will be encrypted. If this array is empty,
        /// then all columns will be encrypted.
        /// </summary>
        [DataMember(Name = "columnNames")]
        public string[] ColumnNames { get; set; }
    }
}
