/*
 * Describes one field definition read from Pipedrive JSON, mapping snake_case keys such as
 * field_type and edit_flag onto properties, with Options holding the selectable choices when
 * present.
 */
namespace Morph.DataDrivers.Pipedrive.Model
{
    internal class EntityField
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public long? Id { get; set; }

        [Newtonsoft.Json.JsonProperty("key")]
        public string? Key { get; set; }

        [Newtonsoft.Json.JsonProperty("name")]
        public string? Name { get; set; }

        [Newtonsoft.Json.JsonProperty("field_type")]
        public string? FieldType { get; set; }

        /// <summary>
        /// ActiveFlag and EditFlag are non-nullable bools, so a missing key deserializes as false.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("active_flag")]
        public bool ActiveFlag { get; set; }

        [Newtonsoft.Json.JsonProperty("edit_flag")]
        public bool EditFlag { get; set; }

        [Newtonsoft.Json.JsonProperty("options")]
        public Option[]? Options { get; set; }
    }
}
