/*
 * One JSON page of items; Value defaults to empty, and NextLink points to further pages.
 */
using Newtonsoft.Json;

namespace Morph.DataDrivers.ExchangeOnline.Dto;

public sealed class ExchangeOnlineCollection<T>
{
  [JsonProperty("value")]
  public T[] Value { get; set; } = [];

  [JsonProperty("@odata.nextLink")]
  public string? NextLink { get; set; }
}
