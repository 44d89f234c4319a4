/*
 * Describes one reload read from JSON: which app it belongs to, its own id, its status and its log
 * text.
 */
using Morph.DataDrivers.Common.Attributes;
using Newtonsoft.Json;

namespace Morph.DataDrivers.Qlik.CloudDTO
{
    public class QlikReloadDescriptor
    {
        public QlikReloadDescriptor()
        {
        }
        /// <summary>
        /// The property named Name receives the JSON appId value, so it holds the app's id, not a
        /// name.
        /// </summary>
        [JsonProperty("appId")]
        [EntityDisplayName("App Id")]
        public string Name { get; set; }

        [JsonProperty("id")]
        [EntityDisplayName("Reload Id")]
        public string Id { get; set; }

        /// <summary>
        /// Parsed into QlikReloadStatus rather than kept as the raw string.
        /// </summary>
        [JsonProperty("status")]
        [EntityDisplayName("Reload Status")]
        public QlikReloadStatus Status { get; set; }

        [JsonProperty("log")]
        [EntityDisplayName("Log")]
        public string Log { get; set; }
		
    }

}
