/*
 * Carries the single string value returned by a ping.
 */
namespace Morph.DataDrivers.BridaRen.Dto
{
    public sealed class PingResponse
    {
        public string Ping { get; set; }
    }
}
