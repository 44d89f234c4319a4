/*
 * Holds the id and name of one Slack channel, filled from the JSON objects in a channel list
 * response by property name.
 */
using Newtonsoft.Json;
using Morph.DataDrivers.Integrators.JsonConverters;


namespace Morph.DataDrivers.SlackBot.Dto
{
    [JsonConverter(typeof(JsonPathConverter))]
    public class SlackChannel
    {
        public SlackChannel() { }
        
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
