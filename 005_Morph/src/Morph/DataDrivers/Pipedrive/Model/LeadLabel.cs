/*
 * Holds one lead label from Pipedrive JSON: its Guid id, name, color, and add and update times,
 * with the times parsed by SafeIsoDateTimeConverter. Its Guid Id is the same type as the entries
 * in Lead.LabelIds.
 */
using System;

namespace Morph.DataDrivers.Pipedrive.Model
{
    internal class LeadLabel
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public Guid? Id { get; set; }

        [Newtonsoft.Json.JsonProperty("name")]
        public string? Name { get; set; }

        [Newtonsoft.Json.JsonProperty("color")]
        public string? Color { get; set; }

        [Newtonsoft.Json.JsonProperty("add_time")]
        [Newtonsoft.Json.JsonConverter(typeof(SafeIsoDateTimeConverter))]
        [Morph.DataDrivers.Common.Attributes.EntityDisplayName("Add Time")]
        public DateTime? AddTime { get; set; }

        [Newtonsoft.Json.JsonProperty("update_time")]
        [Newtonsoft.Json.JsonConverter(typeof(SafeIsoDateTimeConverter))]
        [Morph.DataDrivers.Common.Attributes.EntityDisplayName("Update Time")]
        public DateTime? UpdateTime { get; set; }
    }
}
