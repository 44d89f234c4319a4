/*
 * One user record read from JSON: id, principal name, mail address and display name, each null
 * when absent.
 */
using Newtonsoft.Json;

namespace Morph.DataDrivers.ExchangeOnline.Dto;

public sealed class ExchangeOnlineUser
{
  [JsonProperty("id")]
  public string? Id { get; set; }

  [JsonProperty("userPrincipalName")]
  public string? UserPrincipalName { get; set; }

  [JsonProperty("mail")]
  public string? Mail { get; set; }

  [JsonProperty("displayName")]
  public string? DisplayName { get; set; }
}
