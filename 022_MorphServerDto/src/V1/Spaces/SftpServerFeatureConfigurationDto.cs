/*
 * SFTP feature settings: the inherited enabled flag plus a root folder that is validated by
 * FullyQualifiedPathRequired and is empty by default.
 */
using Morph.Server.Dto.Validators;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Spaces
{
    public sealed class SftpServerFeatureConfigurationDto : SpaceFeatureConfigurationBaseDto
    {
        [JsonProperty("rootFolder")]
        [FullyQualifiedPathRequired]
        public string RootFolder { get; set; } = string.Empty;
    }
}
