/*
 * Describes a file entry parsed from JSON. It has nullable size and dates, and read-only
 * local-time views of those dates. AppName and SpaceName are marked JsonIgnore, so parsing never
 * fills them and serializing never writes them. They hold names that must be assigned after
 * parsing, next to the AppId and SpaceId the JSON supplies.
 */
using Morph.DataDrivers.Common.Attributes;
using Newtonsoft.Json;
using System;

namespace Morph.DataDrivers.Qlik.CloudDTO
{
    public class QlikFileDescriptor
    {
        public QlikFileDescriptor()
        {
        }
        [JsonProperty("id")]
        [EntityDisplayName("File Id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        [EntityDisplayName("File name")]
        public string Name { get; set; }

        [JsonProperty("appId")]
        [EntityDisplayName("App Id")]
        public string AppId { get; set; }

        [JsonIgnore]
        public string AppName { get; set; }

        /// <summary>
        /// Nullable, so a missing or null size stays null rather than becoming zero.
        /// </summary>
        [JsonProperty("size")]
        [EntityDisplayName("File size")]
        public long? Size { get; set; }

        [JsonProperty("createdDate")]
        [EntityDisplayName("Created At")]
        public DateTime? CreatedDate { get; set; }

        /// <summary>
        /// Recomputed on every read and null when CreatedDate is null. ToLocalTime returns a
        /// Local-kind value unchanged and treats any other kind as UTC.
        /// </summary>
        [JsonIgnore]
        public DateTime? CreatedDateLocal
        {
            get
            {
                return CreatedDate?.ToLocalTime();
            }
        }

        [JsonProperty("modifiedDate")]
        [EntityDisplayName("Modified At")]
        public DateTime? ModifiedDate { get; set; }

        /// <summary>
        /// Built from ModifiedDate in the same way as CreatedDateLocal.
        /// </summary>
        [JsonIgnore]
        public DateTime? ModifiedDateLocal
        {
            get
            {
                return ModifiedDate?.ToLocalTime();
            }
        }

        [JsonProperty("spaceId")]
        [EntityDisplayName("Space ID")]
        public string SpaceId { get; set; }

        [JsonIgnore]
        public string SpaceName { get; set; }

        [JsonProperty("ownerId")]
        [EntityDisplayName("Owner ID")]
        public string OwnerId { get; set; }
    }
}
