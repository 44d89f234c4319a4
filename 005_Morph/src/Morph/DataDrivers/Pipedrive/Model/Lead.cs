/*
 * Maps a Pipedrive lead from JSON through Newtonsoft attributes and marks some properties with
 * EntityDisplayName. OwnerId, CreatorId, LabelIds and the nested Value carry no display name. Of
 * the JsonIgnore properties, ValueAmount and ValueCurrency are computed from Value, and LabelNames
 * must be set by other code after deserialization. The three date properties go through
 * SafeIsoDateTimeConverter instead of the default date handling.
 */
using System;
using System.Collections.Generic;

namespace Morph.DataDrivers.Pipedrive.Model
{
    public class Lead
    {
        [Newtonsoft.Json.JsonProperty("id")]
        [Morph.DataDrivers.Common.Attributes.EntityDisplayName("Id")]
        public Guid Id { get; set; }

        [Newtonsoft.Json.JsonProperty("title")]
        [Morph.DataDrivers.Common.Attributes.EntityDisplayName("Title")]
        public string? Title { get; set; }

        [Newtonsoft.Json.JsonProperty("owner_id")]
        public long OwnerId { get; set; }

        [Newtonsoft.Json.JsonProperty("creator_id")]
        public long CreatorId { get; set; }

        /// <summary>
        /// Holds the raw label identifiers and has no display name; the readable labels belong in
        /// LabelNames.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("label_ids")]
        public List<Guid> LabelIds { get; set; }

        /// <summary>
        /// JsonIgnore keeps this out of JSON reading and writing, so it stays null until code
        /// outside this class assigns it.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [Morph.DataDrivers.Common.Attributes.EntityDisplayName("Labels")]
        public string? LabelNames { get; set; }

        /// <summary>
        /// The nested CurrencyAmount is read under the key "Value". It has no display name itself
        /// and is exposed through the two flattened read-only properties below.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Value")]
        public CurrencyAmount? Value { get; set; }

        /// <summary>
        /// Computed from Value on each read, so it is null whenever Value is null. For example, a
        /// Value with Amount 1500 and Currency EUR gives 1500 here and EUR from ValueCurrency.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [Morph.DataDrivers.Common.Attributes.EntityDisplayName("Lead Value")]
        public decimal? ValueAmount => Value?.Amount;

        [Newtonsoft.Json.JsonIgnore]
        [Morph.DataDrivers.Common.Attributes.EntityDisplayName("Currency")]
        public string? ValueCurrency => Value?.Currency;

        /// <summary>
        /// Nullable, so a JSON null or a missing key leaves the date unset.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("expected_close_date")]
        [Newtonsoft.Json.JsonConverter(typeof(SafeIsoDateTimeConverter))]
        [Morph.DataDrivers.Common.Attributes.EntityDisplayName("Expected Close Date")]
        public DateTime? ExpectedCloseDate { get; set; }

        [Newtonsoft.Json.JsonProperty("Note")]
        [Morph.DataDrivers.Common.Attributes.EntityDisplayName("Note")]
        public string? Note { get; set; }

        /// <summary>
        /// Nullable, so a JSON null or a missing key leaves it null rather than 0. OrganizationId
        /// and NextActivityId behave the same way.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("person_id")]
        [Morph.DataDrivers.Common.Attributes.EntityDisplayName("Person Id")]
        public long? PersonId { get; set; }

        [Newtonsoft.Json.JsonProperty("organization_id")]
        [Morph.DataDrivers.Common.Attributes.EntityDisplayName("Organization Id")]
        public long? OrganizationId { get; set; }

        [Newtonsoft.Json.JsonProperty("is_archived")]
        [Morph.DataDrivers.Common.Attributes.EntityDisplayName("Is Archived")]
        public bool IsArchived { get; set; }

        [Newtonsoft.Json.JsonProperty("source_name")]
        [Morph.DataDrivers.Common.Attributes.EntityDisplayName("Source Name")]
        public string? SourceName { get; set; }

        [Newtonsoft.Json.JsonProperty("was_seen")]
        [Morph.DataDrivers.Common.Attributes.EntityDisplayName("Was Seen")]
        public bool WasSeen { get; set; }

        [Newtonsoft.Json.JsonProperty("next_activity_id")]
        [Morph.DataDrivers.Common.Attributes.EntityDisplayName("Next Activity Id")]
        public long? NextActivityId { get; set; }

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
