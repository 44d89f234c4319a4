/*
 * Holds the settings of each space feature under fixed camelCase JSON keys; every property starts
 * with a fresh default instance, so a new object has no null feature entries.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Spaces
{
    public sealed class SpaceFeaturesConfigurationDto
    {
        /// <summary>
        /// With Newtonsoft.Json, a key missing from the input leaves the default instance in place,
        /// while an explicit null replaces it.
        /// </summary>
        [JsonProperty("catalog")]
        public CatalogFeatureConfigurationDto Catalog { get; set; } = new CatalogFeatureConfigurationDto();
        [JsonProperty("tasks")]
        public TasksFeatureConfigurationDto Tasks { get; set; } = new TasksFeatureConfigurationDto();
        [JsonProperty("apiServer")]
        public ApiServerFeatureConfigurationDto ApiServer { get; set; } = new ApiServerFeatureConfigurationDto();
        [JsonProperty("files")]
        public FilesFeatureConfigurationDto Files { get; set; } = new FilesFeatureConfigurationDto();
        /// <summary>
        /// Its default has Enabled set to false and an empty RootFolder.
        /// </summary>
        [JsonProperty("sftpServer")]
        public SftpServerFeatureConfigurationDto SftpServer { get; set; } = new SftpServerFeatureConfigurationDto();
        [JsonProperty("webPages")]
        public WebPagesFeatureConfigurationDto WebPages { get; set; } = new WebPagesFeatureConfigurationDto();
        [JsonProperty("webAutomation")]
        public WebAutomationFeatureConfigurationDto WebAutomation { get; set; } = new WebAutomationFeatureConfigurationDto();
        [JsonProperty("connectors")]
        public ConnectorsFeatureConfigurationDto Connectors { get; set; } = new ConnectorsFeatureConfigurationDto();
    }
}
