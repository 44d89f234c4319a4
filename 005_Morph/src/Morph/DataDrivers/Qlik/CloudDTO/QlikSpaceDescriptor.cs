/*
 * Describes a space read from JSON, with identity, ownership, tenant and text fields plus creation
 * and update times. Unlike the other descriptors, its dates are non-nullable DateTime.
 */
using Morph.DataDrivers.Common.Attributes;
using Newtonsoft.Json;
using System;

namespace Morph.DataDrivers.Qlik.CloudDTO
{
    public class QlikSpaceDescriptor
    {
        public QlikSpaceDescriptor()
        {
        }

        [JsonProperty("id")]
        [EntityDisplayName("Id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        [EntityDisplayName("Space Type")]
        public string SpaceType { get; set; }

        [JsonProperty("ownerId")]
        [EntityDisplayName("Owner Id")]
        public string OwnerId { get; set; }

        [JsonProperty("tenantId")]
        [EntityDisplayName("Tenant Id")]
        public string TenantId { get; set; }

        [JsonProperty("name")]
        [EntityDisplayName("Name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        [EntityDisplayName("Description")]
        public string Description { get; set; }

        /// <summary>
        /// A missing createdAt key leaves DateTime.MinValue, while an explicit JSON null makes
        /// Newtonsoft.Json throw during parsing. UpdatedAt behaves the same way.
        /// </summary>
        [JsonProperty("createdAt")]
        [EntityDisplayName("Created At")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("createdBy")]
        [EntityDisplayName("Created By")]
        public string CreatedBy { get; set; }

        [JsonProperty("updatedAt")]
        [EntityDisplayName("Updated At")]
        public DateTime UpdatedAt { get; set; }
    }
}
