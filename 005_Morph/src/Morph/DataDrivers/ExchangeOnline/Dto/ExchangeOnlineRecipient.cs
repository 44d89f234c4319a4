/*
 * Wraps the emailAddress object of one JSON recipient entry.
 */
using Newtonsoft.Json;

namespace Morph.DataDrivers.ExchangeOnline.Dto;

public sealed class ExchangeOnlineRecipient
{
  [JsonProperty("emailAddress")]
  public ExchangeOnlineEmailAddress? EmailAddress { get; set; }
}
