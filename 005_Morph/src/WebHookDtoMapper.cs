/*
 * Maps between gateway webhook model types and the SDK DTOs. Outgoing get-messages and acknowledge
 * requests combine a request with the endpoint id and secret key of a GatewayEndpointLink.
 * Incoming responses are mapped back into F# union, option and Result types. Status strings are
 * matched against looked-up strings. An unknown message-pop result throws, while an unknown
 * acknowledgment result becomes an UnknownGatewayMessageResult value. Each envelope's content
 * becomes an F# Result, which is Error whenever the envelope carries non-blank error text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.GatewayInteraction.Model;
using Morph.FSContracts;

static class WebHookDtoMapper
{
	public static WebHookGetMessagesRequestDto ToGetMessagesRequestDto(WebHookGetMessagesRequest request, GatewayEndpointLink endpointLink)
	{
		if (request is null)
			throw new ArgumentNullException(StringResolver.Lookup(-1523358114));
		return new WebHookGetMessagesRequestDto {
			                                        Limit = request.Limit,
			                                        PeekOnly = request.PeekOnly,
			                                        WebHookEndpointId = endpointLink.WebHookEndpointId,
			                                        WebHookSecretKey = endpointLink.WebHookSecretKey,
			                                        SessionId = request.SessionId
		                                        };
	}

	/// <summary>
	/// A non-blank error takes precedence: the Error case is returned and content is never read, so
	/// content may be null only in that case. Otherwise the body becomes Some only when it is not
	/// null. IsBase64Encoded and the ISO 8601 push time become Some only when they have a value.
	/// Query parameters and headers may repeat keys, so they are grouped into arrays; path
	/// parameters use a plain dictionary.
	/// </summary>
	private static FSharpResult<WebHookMessageContent, Exception> ToFSharpMessageContent(WebHookMessageContentDto content, string error)
	{
		if (!string.IsNullOrWhiteSpace(error))
			return FSharpResult<WebHookMessageContent, Exception>.NewError(new Exception(error));
		return FSharpResult<WebHookMessageContent, Exception>.NewOk(new WebHookMessageContent(
			                                                            OptionExt.SomeIfNotNull(content.BodyBase64),
			                                                            content.Path,
			                                                            content.HttpMethod,
			                                                            ToDictionaryWithArrayValues(content.QueryStringParameters),
			                                                            ToDictionary(content.PathParameters),
			                                                            ToDictionaryWithArrayValues(content.Headers),
			                                                            OptionExt.SomeIfNotNullNullable(content.IsBase64Encoded),
			                                                            OptionExt.SomeIfNotNullNullable(DateTimeUtil.ParseISO8601DateNullable(content.PushDateTime))));
	}

	/// <summary>
	/// A null list yields an empty dictionary. Keys must be unique, because ToDictionary throws
	/// ArgumentException on a repeated key.
	/// </summary>
	private static Dictionary<string, string> ToDictionary(List<StringKeyValueItemDto> items)
	{
		if (items == null)
			return new Dictionary<string, string>();
		return items.ToDictionary(item => item.Key, item => item.Value);
	}

	/// <summary>
	/// Values keep their input order within each key. For example, (a,1),(b,2),(a,3) gives a→[1,3]
	/// and b→[2]. A null list yields an empty dictionary.
	/// </summary>
	private static Dictionary<string, string[]> ToDictionaryWithArrayValues(List<StringKeyValueItemDto> items)
	{
		if (items == null)
			return new Dictionary<string, string[]>();
		var grouped = new Dictionary<string, List<string>>();
		foreach (var item in items)
		{
			if (grouped.TryGetValue(item.Key, out var values))
				values.Add(item.Value);
			else
				grouped.Add(item.Key, new List<string> { item.Value });
		}

		return grouped.ToDictionary(pair => pair.Key, pair => pair.Value.ToArray());
	}

	/// <summary>
	/// The push date is required and parsed strictly. The pop and handled dates use the nullable
	/// parser and become Some only when a value results.
	/// </summary>
	private static WebHookMessageEnvelope ToFSharpMessageEnvelope(WebHookMessageEnvelopeDto envelope)
	{
		if (envelope == null)
			throw new ArgumentNullException(StringResolver.Lookup(-1523358123));
		return new WebHookMessageEnvelope(envelope.Id,
		                                  envelope.ClientId,
		                                  envelope.WebHookId,
		                                  envelope.PubicKeyHash,
		                                  DateTimeUtil.ParseISO8601Date(envelope.PushDateTime),
		                                  OptionExt.SomeIfNotNullNullable(DateTimeUtil.ParseISO8601DateNullable(envelope.PopDateTime)),
		                                  OptionExt.SomeIfNotNullNullable(DateTimeUtil.ParseISO8601DateNullable(envelope.HandledDateTime)),
		                                  ToFSharpMessageContent(envelope.WebHookMessageContent, envelope.Error));
	}

	private static GatewayEndpointEnumerationItem ToEndpointEnumerationItem(GatewayEndpointEnumerationItemDto item)
	{
		if (item == null)
			throw new ArgumentNullException(StringResolver.Lookup(-1523358136));
		return new GatewayEndpointEnumerationItem { Id = item.Id, Name = item.Name, EndpointUrl = item.EndpointUrl };
	}

	public static GatewayEndpointsEnumeration ToEndpointsEnumeration(GatewayEndpointsEnumerationResponseDto response)
	{
		if (response == null)
			throw new ArgumentNullException(StringResolver.Lookup(-1523358145));
		var enumeration = new GatewayEndpointsEnumeration();
		// A null Values collection gives an empty array rather than null. A null item inside it
		// still throws through ToEndpointEnumerationItem.
		enumeration.Values = response.Values?.Select(ToEndpointEnumerationItem).ToArray()
		                     ?? new GatewayEndpointEnumerationItem[0];
		return enumeration;
	}

	public static WebHookAcknowledgeMessagesRequestDto ToAcknowledgeMessagesRequestDto(WebHookAcknowledgeMessagesRequest request, GatewayEndpointLink endpointLink)
	{
		if (request is null)
			throw new ArgumentNullException(StringResolver.Lookup(-1523358158));
		return new WebHookAcknowledgeMessagesRequestDto {
			                                                WebHookEndpointId = endpointLink.WebHookEndpointId,
			                                                WebHookSecretKey = endpointLink.WebHookSecretKey,
			                                                Acknowledgments = request.Acknowledgments.Select(ToAcknowledgmentDto).ToArray(),
			                                                SessionId = request.SessionId
		                                                };
	}

	/// <summary>
	/// Ack maps to one looked-up string; every other signal value maps to a second one.
	/// </summary>
	private static WebHookMessageAcknowledgmentDto ToAcknowledgmentDto(WebHookMessageAcknowledgment acknowledgment)
	{
		return new WebHookMessageAcknowledgmentDto {
			                                           AcknowledgmentSignal = acknowledgment.AcknowledgmentSignal == AcknowledgmentSignal.Ack
				                                           ? StringResolver.Lookup(-1523358180)
				                                           : StringResolver.Lookup(-1523358167),
			                                           MessageId = acknowledgment.MessageId
		                                           };
	}

	/// <summary>
	/// PopResult is compared against four looked-up strings in turn. The first two carry the mapped
	/// envelopes, either as a full result or as a partial result because a quota was exceeded. The
	/// next two are value-less cases. Any other value, null included, throws an Exception whose
	/// message includes the received PopResult.
	/// </summary>
	public static WebHookGetMessagesResponse ToGetMessagesResponse(WebHookGetMessagesResponseDto response)
	{
		if (response == null)
			throw new ArgumentNullException(StringResolver.Lookup(-1523358190));
		var popResult = response.PopResult;
		if (popResult == StringResolver.Lookup(-1523322555))
			return WebHookGetMessagesResponse.NewOK(response.Values.Select(ToFSharpMessageEnvelope).ToArray());
		if (popResult == StringResolver.Lookup(-1523358199))
			return WebHookGetMessagesResponse.NewPartialResultQuotaExceeded(response.Values.Select(ToFSharpMessageEnvelope).ToArray());
		if (popResult == StringResolver.Lookup(-1523358234))
			return WebHookGetMessagesResponse.QuotaExceeded;
		if (popResult == StringResolver.Lookup(-1523358254))
			return WebHookGetMessagesResponse.TooManyRequests;
		throw new Exception(StringResolver.Lookup(-1523358276) + response.PopResult + StringResolver.Lookup(-1523336489));
	}

	private static WebHookMessageAcknowledgmentResultItem ToFSharpAckResultItem(WebHookMessageAcknowledgmentResultItemDto item)
	{
		if (item == null)
			throw new ArgumentNullException(StringResolver.Lookup(-1523358322));
		return new WebHookMessageAcknowledgmentResultItem(item.MessageId, ToAcknowledgmentResultType(item.Payload));
	}

	public static AcknowledgeMessagesResult ToAcknowledgeMessagesResult(WebHookAcknowledgeMessagesResponseDto response)
	{
		if (response == null)
			throw new ArgumentNullException(StringResolver.Lookup(-1523358331));
		// Each result item keeps its message id, and its payload's result string is converted by
		// ToAcknowledgmentResultType, preserving item order.
		return new AcknowledgeMessagesResult(response.Values.Select(ToFSharpAckResultItem).ToArray());
	}

	/// <summary>
	/// The result string is checked against eight looked-up strings. The first six give value-less
	/// cases. The internal-error case carries the payload message, and the next case carries the
	/// payload code plus its message as an option. Any other string becomes
	/// UnknownGatewayMessageResult with code 0 and a message quoting that string, so an
	/// unrecognised result does not throw here.
	/// </summary>
	internal static WebHookMessageAcknowledgmentResultType ToAcknowledgmentResultType(WebHookMessageAcknowledgmentResultPayloadDto payload)
	{
		var result = payload.AcknowledgmentResult;
		if (result == StringResolver.Lookup(-1523358344))
			return WebHookMessageAcknowledgmentResultType.InvalidWebhook;
		if (result == StringResolver.Lookup(-1523358363))
			return WebHookMessageAcknowledgmentResultType.SuccessAck;
		if (result == StringResolver.Lookup(-1523358382))
			return WebHookMessageAcknowledgmentResultType.SuccessNack;
		if (result == StringResolver.Lookup(-1523358400))
			return WebHookMessageAcknowledgmentResultType.InvalidStatusRequested;
		if (result == StringResolver.Lookup(-1523358427))
			return WebHookMessageAcknowledgmentResultType.MessageNotFound;
		if (result == StringResolver.Lookup(-1523358449))
			return WebHookMessageAcknowledgmentResultType.InvalidPopDateIsNull;
		if (result == StringResolver.Lookup(-1523358478))
			return WebHookMessageAcknowledgmentResultType.NewInternalGatewayError(payload.Message);
		if (result == StringResolver.Lookup(-1523358503))
			return WebHookMessageAcknowledgmentResultType.NewUnknownGatewayMessageResult(payload.Code, OptionExt.SomeIfNotNull(payload.Message));
		return WebHookMessageAcknowledgmentResultType.NewUnknownGatewayMessageResult(
			0,
			FSharpOption<string>.Some(StringResolver.Lookup(-1523358537) + payload.AcknowledgmentResult + StringResolver.Lookup(-1523336489)));
	}
}
