/*
 * One selectable choice of an EntityField, pairing a string id with its label.
 */
namespace Morph.DataDrivers.Pipedrive.Model
{
    internal class Option
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public string? Id { get; set; }

        [Newtonsoft.Json.JsonProperty("label")]
        public string? Label { get; set; }
    }
}
