/*
 * One mail message as read from JSON: identifiers, subject, body and preview, sender and recipient
 * lists, received time, flags and extended properties. The recipient and extended-property arrays
 * start empty, so missing properties do not leave them null.
 */
using System;
using Newtonsoft.Json;

namespace Morph.DataDrivers.ExchangeOnline.Dto;

public sealed class ExchangeOnlineMessage
{
  [JsonProperty("id")]
  public string? Id { get; set; }

  [JsonProperty("subject")]
  public string? Subject { get; set; }

  [JsonProperty("body")]
  public ExchangeOnlineItemBody? Body { get; set; }

  [JsonProperty("bodyPreview")]
  public string? BodyPreview { get; set; }

  [JsonProperty("from")]
  public ExchangeOnlineFrom? From { get; set; }

  [JsonProperty("toRecipients")]
  public ExchangeOnlineRecipient[] ToRecipients { get; set; } = [];

  [JsonProperty("ccRecipients")]
  public ExchangeOnlineRecipient[] CcRecipients { get; set; } = [];

  [JsonProperty("bccRecipients")]
  public ExchangeOnlineRecipient[] BccRecipients { get; set; } = [];

  [JsonProperty("receivedDateTime")]
  public DateTime? ReceivedDateTime { get; set; }

  [JsonProperty("isRead")]
  public bool? IsRead { get; set; }

  [JsonProperty("hasAttachments")]
  public bool? HasAttachments { get; set; }

  [JsonProperty("parentFolderId")]
  public string? ParentFolderId { get; set; }

  [JsonProperty("internetMessageId")]
  public string? InternetMessageId { get; set; }

  [JsonProperty("sender")]
  public ExchangeOnlineRecipient? Sender { get; set; }

  /// <summary>
  /// TextBody, HtmlBody and Size are skipped by the serializer, so they hold only what code sets on
  /// the object.
  /// </summary>
  [JsonIgnore]
  public string? TextBody { get; set; }

  [JsonIgnore]
  public string? HtmlBody { get; set; }

  [JsonIgnore]
  public long? Size { get; set; }

  [JsonProperty("singleValueExtendedProperties")]
  public ExchangeOnlineSingleValueExtendedProperty[] SingleValueExtendedProperties { get; set; } = [];
}
