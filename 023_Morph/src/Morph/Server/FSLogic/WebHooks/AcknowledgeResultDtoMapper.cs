/*
 * Converts webhook message and acknowledgement DTOs into F# domain models. ToModel decrypts a
 * message through the caller-supplied function and wraps the outcome in a Result, so a payload
 * that cannot be decrypted still yields an envelope. MapFromDto turns a mark response into an
 * acknowledgement result. Nullable DTO fields become F# options.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq.Expressions;
using App.Connectors;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.WebHook.ApiModels;
using Errors = Microsoft.FSharp.Core.ExtraTopLevelOperators;
using Operators = Microsoft.FSharp.Core.Operators;
using PrintfModule = Microsoft.FSharp.Core.PrintfModule;

namespace Morph.Server.FSLogic.WebHooks
{
  [global::System.Serializable]
  [CompilationMapping(SourceConstructFlags.Module)]
  [AbstractClass]
  [Sealed]
  internal static class AcknowledgeResultDtoMapper
  {
    internal static WebHookMessageEnvelope ToModel(MessageDto messageDto, FSharpFunc<MessageDto, ApiGatewayPayload> decryptor)
    {
        FSharpResult<WebHookMessageContent, Exception> FSharpResult_WebHookMessageContent__Exception_;
        // Any exception from the decryptor or from building the content is captured as an Error
        // rather than propagated.
        try
        {
          ApiGatewayPayload payload = decryptor.Invoke(messageDto);
          FSharpResult_WebHookMessageContent__Exception_ = FSharpResult<WebHookMessageContent, Exception>.NewOk(new WebHookMessageContent(OptionExt.SomeIfNotNull<string>(payload.Body), payload.Path, payload.HttpMethod, payload.MultiValueQueryStringParameters, payload.PathParameters, payload.MultiValueHeaders, OptionExt.SomeIfNotNullNullable<bool>(payload.IsBase64Encoded), OptionExt.SomeIfNotNullNullable<DateTime>(payload.PushDateTime)));
        }
        catch (Exception exception)
        {
          // A thrown object arriving as RuntimeWrappedException is unwrapped, so the Error holds
          // the inner object.
          if (exception is RuntimeWrappedException)
            exception = (Exception) ((RuntimeWrappedException) exception).WrappedException;
          Exception ex = exception;
          FSharpResult_WebHookMessageContent__Exception_ = FSharpResult<WebHookMessageContent, Exception>.NewError(ex);
        }
        FSharpResult<WebHookMessageContent, Exception> payloadResult = FSharpResult_WebHookMessageContent__Exception_;
        // Envelope metadata comes straight from the DTO whatever the payload outcome; a null
        // PopDateTime or HandledDateTime becomes None.
        return new WebHookMessageEnvelope(messageDto.Id, messageDto.ClientId, messageDto.WebHookId, messageDto.PublicKeyHash, messageDto.PushDateTime, OptionExt.SomeIfNotNullNullable<DateTime>(messageDto.PopDateTime), OptionExt.SomeIfNotNullNullable<DateTime>(messageDto.HandledDateTime), payloadResult);
    }

    internal static AcknowledgeMessagesResult MapFromDto(MarkResponse dto)
    {
      // A missing response or data list throws instead of producing an empty result.
      if (dto == null || dto.Data == null)
        throw new Exception("MarkResponse or MarkResponse.Data is null");
      List<MarkResult> list = dto.Data;
      // Each MarkResult is mapped in order and collected into an array; an empty list gives an
      // empty array.
      return new AcknowledgeMessagesResult(ArrayModule.OfSeq<WebHookMessageAcknowledgmentResultItem>(Microsoft.FSharp.Collections.SeqModule.Map<MarkResult, WebHookMessageAcknowledgmentResultItem>(AcknowledgmentItemMapper.Instance, list)));
    }
  }
}
