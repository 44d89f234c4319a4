/*
 * Groups the named links under a JSON links object. Self, open, collections and next each map to a
 * QlikLink, and any key that is absent leaves its property null.
 */
using Morph.DataDrivers.Common.Attributes;
using Newtonsoft.Json;

namespace Morph.DataDrivers.Qlik.CloudDTO
{
    public class QlikLinksCollection
    {
        public QlikLinksCollection()
        {
        }

        [JsonProperty("self")]
        [EntityDisplayName("Self")]
        public QlikLink Self { get; set; }

        [JsonProperty("open")]
        [EntityDisplayName("Open")]
        public QlikLink Open { get; set; }

        [JsonProperty("collections")]
        [EntityDisplayName("Collections")]
        public QlikLink Collections { get; set; }

        [JsonProperty("next")]
        [EntityDisplayName("Next")]
        public QlikLink Next { get; set; }
    }
}
