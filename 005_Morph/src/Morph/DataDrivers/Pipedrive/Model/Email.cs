/*
 * Holds one email entry from a Pipedrive JSON payload: its label, address value and primary flag.
 */
namespace Morph.DataDrivers.Pipedrive.Model
{
    internal class Email
    {
        [Newtonsoft.Json.JsonProperty("label")]
        public string? Label { get; set; }

        [Newtonsoft.Json.JsonProperty("value")]
        public string? Value { get; set; }

        [Newtonsoft.Json.JsonProperty("primary")]
        public bool Primary { get; set; }
    }
}
