/*
 * Name and address pair read from a JSON emailAddress object; either may be null.
 */
using Newtonsoft.Json;

namespace Morph.DataDrivers.ExchangeOnline.Dto;

public sealed class ExchangeOnlineEmailAddress
{
  [JsonProperty("name")]
  public string? Name { get; set; }

  [JsonProperty("address")]
  public string? Address { get; set; }
}
