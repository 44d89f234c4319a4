/*
 * Deserialization shape for a Teams team, mapping JSON 'id' and 'displayName' to properties.
 */
using Newtonsoft.Json;

namespace Morph.DataDrivers.TeamsBot.Dto
{
    public class TeamsBotTeam
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }
    }
}
