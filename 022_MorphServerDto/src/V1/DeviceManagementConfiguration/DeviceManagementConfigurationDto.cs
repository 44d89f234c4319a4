/*
 * Device management settings, holding outgoing SSL client settings that may be null.
 */
using Morph.Server.Dto.V1.OutgoingSslConnectionSettings;

namespace Morph.Server.Dto.V1.DeviceManagementConfiguration
{
    public class DeviceManagementConfigurationDto
    {
        public SslClientSettingsDto? SslClientSettings { get; set; }
    }
}
