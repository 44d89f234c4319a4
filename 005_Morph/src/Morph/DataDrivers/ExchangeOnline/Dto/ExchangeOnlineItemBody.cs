/*
 * Message body read from JSON: the content and its content type, both possibly null.
 */
using Newtonsoft.Json;

namespace Morph.DataDrivers.ExchangeOnline.Dto;

public sealed class ExchangeOnlineItemBody
{
  [JsonProperty("contentType")]
  public string? ContentType { get; set; }

  [JsonProperty("content")]
  public string? Content { get; set; }
}
