/*
 * Server time string, time zone and UTC offset in whole minutes.
 */
namespace Morph.Server.Dto.V1.Server
{
    public class ServerTimeDto
    {
        public string? ServerTimeISO8601 { get; set; }
        public string? Timezone { get; set; }
        public int UtcOffsetMinutes { get; set; }
    }
}
