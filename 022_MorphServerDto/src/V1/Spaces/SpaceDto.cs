using System.Collections.Generic;

using Morph.Server.Dto.V1.WebAutomation.Environment;

using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Spaces
{
    /// <summary>
    /// Full space settings. String and array members default to empty rather than null, while the
    /// feature and access members start null.
    /// </summary>
    public class SpaceDto
    {
        public string SpaceName { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string PublicFolder { get; set; } = string.Empty;
        public string UploadsFolder { get; set; } = string.Empty;
        public string RepositoryFile { get; set; } = string.Empty;
        public string RunAsAccountStringToken { get; set; } = "";
        public bool AllowUnsignedProjects { get; set; }
        public bool DisableProgramsExecution { get; set; }

        public NotificationsSuppressionModeDto NotificationsSuppression { get; set; }

        /// <summary>
        /// Empty by default, so a body that omits recipients still yields an empty array rather
        /// than null.
        /// </summary>
        public string[] EmailRecipients { get; set; } = new string[] { };

        public bool IsEmailNotificationsEnabled { get; set; }

        /// <summary>
        /// Node configuration. And is somevalidation options
        /// </summary>
        public SpaceFeaturesConfigurationDto FeaturesConfiguration { get; set; }

        /// <summary>
        /// Could be const. Is used as validation options.
        /// </summary>
        [JsonProperty("featuresState")]
        public SpaceFeaturesStateDto FeaturesState { get; set; }

        /// <summary>
        /// Could be const. Is used as validation options only.
        /// </summary>
        [JsonProperty("userAccessConfiguration")]
        public SpaceUserAccessConfigDto UserAccessConfiguration { get; set; }

        /// <summary>
        /// Could be const. Is used as validation options only.
        /// </summary>
        [JsonProperty("repositorySharing")]
        public IReadOnlyCollection<string> RepositorySharing { get; set; }
    }
}
