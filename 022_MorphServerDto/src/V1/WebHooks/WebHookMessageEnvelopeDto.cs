/*
 * A stored webhook message with its ids, its content, an error text and three timestamps.
 * PushDateTime is always present, while PopDateTime and HandledDateTime may be null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System;
using System.ComponentModel.DataAnnotations;
using Morph.Server.Dto;

namespace Morph.Server.Dto.V1.WebHooks;

public sealed class WebHookMessageEnvelopeDto
{
    public string Id { get; set; }
    public string ClientId { get; set; }
    public string WebHookId { get; set; }
    public string PubicKeyHash { get; set; }
    public DateTime PushDateTime { get; set; }
    public DateTime? PopDateTime { get; set; }
    public DateTime? HandledDateTime { get; set; }
    public WebHookMessageContentDto WebHookMessageContent { get; set; }
    public string Error { get; set; }
}
