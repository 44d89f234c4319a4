/*
 * Wraps the SSL client settings of the device management configuration under the JSON key
 * sslClientSettings.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    [DataContract]
    public class DeviceManagementConfigurationDto
    {
        [DataMember(Name = "sslClientSettings")]
        public SslClientSettingsDto SslClientSettings { get; set; }
    }
}
