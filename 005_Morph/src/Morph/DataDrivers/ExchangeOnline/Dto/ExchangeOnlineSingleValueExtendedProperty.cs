/*
 * One extended property read from JSON: an id and its value as a string.
 */
using Newtonsoft.Json;

namespace Morph.DataDrivers.ExchangeOnline.Dto;

public sealed class ExchangeOnlineSingleValueExtendedProperty
{
  [JsonProperty("id")]
  public string? Id { get; set; }

  [JsonProperty("value")]
  public string? Value { get; set; }
}
