/*
 * Wraps the emailAddress object of a message's JSON from field.
 */
using Newtonsoft.Json;

namespace Morph.DataDrivers.ExchangeOnline.Dto;

public sealed class ExchangeOnlineFrom
{
  [JsonProperty("emailAddress")]
  public ExchangeOnlineEmailAddress? EmailAddress { get; set; }
}
