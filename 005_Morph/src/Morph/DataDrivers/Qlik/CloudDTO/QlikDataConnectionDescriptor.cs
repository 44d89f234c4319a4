/*
 * Describes a data connection read from JSON. Each property is bound to a lowercase JSON key by
 * JsonProperty and carries an EntityDisplayName label. All fields are strings, so any absent key
 * leaves its property null.
 */
using Morph.DataDrivers.Common.Attributes;
using Newtonsoft.Json;

namespace Morph.DataDrivers.Qlik.CloudDTO
{
    public class QlikDataConnectionDescriptor
    {
        public QlikDataConnectionDescriptor()
        {
        }

        [JsonProperty("id")]
        [EntityDisplayName("Id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        [EntityDisplayName("Name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        [EntityDisplayName("Connection type")]
        public string Type { get; set; }

        [JsonProperty("connectStatement")]
        [EntityDisplayName("Connect statement")]
        public string ConnectStatement { get; set; }

        /// <summary>
        /// Bound to the key spaceId; the property is spelled SpaceID here but SpaceId in the other
        /// descriptors.
        /// </summary>
        [JsonProperty("spaceId")]
        [EntityDisplayName("Space id")]
        public string SpaceID { get; set; }
    }
}
