/*
 * Describes an app or other resource item from JSON. The resource* keys carry its identity, type,
 * reload state and timestamps, and the links key holds its related URLs. Every date is nullable,
 * so an absent timestamp stays null instead of becoming DateTime.MinValue. Each property has a
 * display label for listing.
 */
using Morph.DataDrivers.Common.Attributes;
using Newtonsoft.Json;
using System;

namespace Morph.DataDrivers.Qlik.CloudDTO
{
    public class QlikItemDescriptor
    {
        public QlikItemDescriptor()
        {
        }

        [JsonProperty("name")]
        [EntityDisplayName("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Bound to the JSON key resourceId, not id, so an id key in the payload is ignored.
        /// </summary>
        [JsonProperty("resourceId")]
        [EntityDisplayName("Id")]
        public string Id { get; set; }

        [JsonProperty("description")]
        [EntityDisplayName("Description")]
        public string Description { get; set; }

        [JsonProperty("spaceId")]
        [EntityDisplayName("Space Id")]
        public string SpaceId { get; set; }

        [JsonProperty("resourceCreatedAt")]
        [EntityDisplayName("Resource created at")]
        public DateTime? ResourceCreatedAt { get; set; }

        [JsonProperty("resourceLink")]
        [EntityDisplayName("Resource link")]
        public string ResourceLink { get; set; }

        [JsonProperty("resourceReloadEndTime")]
        [EntityDisplayName("Resource reload end time")]
        public DateTime? ResourceReloadEndTime { get; set; }

        [JsonProperty("resourceReloadStatus")]
        [EntityDisplayName("Resource reload status")]
        public string ResourceReloadStatus { get; set; }

        [JsonProperty("resourceSubType")]
        [EntityDisplayName("Resource SubType")]
        public string ResourceSubType { get; set; }

        [JsonProperty("resourceType")]
        [EntityDisplayName("Resource type")]
        public string ResourceType { get; set; }

        [JsonProperty("resourceUpdatedAt")]
        [EntityDisplayName("Resource updated at")]
        public DateTime? ResourceUpdatedAt { get; set; }

        [JsonProperty("tenantId")]
        [EntityDisplayName("TenantId")]
        public string TenantId { get; set; }

        [JsonProperty("thumbnailId")]
        [EntityDisplayName("ThumbnailId")]
        public string ThumbnailId { get; set; }

        [JsonProperty("updatedAt")]
        [EntityDisplayName("UpdatedAt")]
        public DateTime? UpdatedAt { get; set; }

        [JsonProperty("updaterId")]
        [EntityDisplayName("UpdaterId")]
        public string UpdaterId { get; set; }

        /// <summary>
        /// A nested object whose self, open, collections and next entries are parsed into QlikLink
        /// values. It stays null when the key is absent.
        /// </summary>
        [JsonProperty("links")]
        [EntityDisplayName("Links")]
        public QlikLinksCollection Links { get; set; }
    }
}
