/*
 * One mail folder as read from JSON, with its identity, parent link, item counts and hidden flag.
 * Every scalar is nullable, so a property missing from the response stays null; the
 * extended-property array defaults to empty instead.
 */
using Newtonsoft.Json;

namespace Morph.DataDrivers.ExchangeOnline.Dto;

public sealed class ExchangeOnlineMailFolder
{
  [JsonProperty("id")]
  public string? Id { get; set; }

  [JsonProperty("displayName")]
  public string? DisplayName { get; set; }

  [JsonProperty("parentFolderId")]
  public string? ParentFolderId { get; set; }

  [JsonProperty("childFolderCount")]
  public int? ChildFolderCount { get; set; }

  [JsonProperty("totalItemCount")]
  public int? TotalItemCount { get; set; }

  [JsonProperty("unreadItemCount")]
  public int? UnreadItemCount { get; set; }

  [JsonProperty("isHidden")]
  public bool? IsHidden { get; set; }

  [JsonProperty("singleValueExtendedProperties")]
  public ExchangeOnlineSingleValueExtendedProperty[] SingleValueExtendedProperties { get; set; } = [];
}
