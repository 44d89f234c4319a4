/*
 * Holds one attachment entry as Newtonsoft.Json deserializes it from the property names shown. The
 * three Is... properties classify it by comparing the @odata.type value case-insensitively with
 * the file, item and reference attachment type names. A null type makes all three false.
 */
using System;
using Newtonsoft.Json;

namespace Morph.DataDrivers.ExchangeOnline.Dto;

public sealed class ExchangeOnlineAttachment
{
  [JsonProperty("@odata.type")]
  public string? ODataType { get; set; }

  [JsonProperty("id")]
  public string? Id { get; set; }

  [JsonProperty("name")]
  public string? Name { get; set; }

  [JsonProperty("contentType")]
  public string? ContentType { get; set; }

  [JsonProperty("size")]
  public long? Size { get; set; }

  [JsonProperty("isInline")]
  public bool? IsInline { get; set; }

  public bool IsFileAttachment =>
    string.Equals(ODataType, "#microsoft.graph.fileAttachment", StringComparison.OrdinalIgnoreCase);

  public bool IsItemAttachment =>
    string.Equals(ODataType, "#microsoft.graph.itemAttachment", StringComparison.OrdinalIgnoreCase);

  public bool IsReferenceAttachment =>
    string.Equals(ODataType, "#microsoft.graph.referenceAttachment", StringComparison.OrdinalIgnoreCase);
}
