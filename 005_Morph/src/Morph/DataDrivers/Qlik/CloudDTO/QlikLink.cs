/*
 * Wraps one link object from JSON, whose href key becomes Url.
 */
using Morph.DataDrivers.Common.Attributes;
using Newtonsoft.Json;

namespace Morph.DataDrivers.Qlik.CloudDTO
{
    public class QlikLink
    {
        public QlikLink()
        {
        }

        [JsonProperty("href")]
        [EntityDisplayName("URL")]
        public string Url { get; set; }
    }
}
