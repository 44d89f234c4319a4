/*
 * Plain data holders: JSON-mapped pagination and amount-with-currency records, plus an internal
 * wrapper pairing a raw custom-field value with a name assigned later.
 */
using System.Runtime.CompilerServices;
using Morph.FSContracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.Pipedrive.Model
{
    public class AdditionalData
    {
        public AdditionalData() { }
        [JsonProperty("pagination")]
        public PaginationInfo Pagination { get; set; }
    }
    
    public class CurrencyAmount
    {
        public CurrencyAmount() { }
        [JsonProperty("Amount")]
        [Morph.DataDrivers.Common.Attributes.EntityDisplayName("Amount")]
        public decimal Amount { get; set; }
        [JsonProperty("Currency")]
        [Morph.DataDrivers.Common.Attributes.EntityDisplayName("Currency")]
        public string Currency { get; set; }

    }

    internal class CustomFieldRecord
    {
        public CustomFieldRecord(object value)
        {
            this.Value = value;
        }
        public object Value { get; }
        public string ResolvedName { get; set; }
        /// <summary>
        /// Yields the empty string rather than null when Value is null, otherwise the value's own
        /// text.
        /// </summary>
        public override string ToString()
        {
            return this.Value?.ToString() ?? string.Empty;
        }
    }
}
