/*
 * Writes the HTTP response for a completed workflow, driven by the named fields of its record
 * payload. A Nothing payload gives 204. A record must carry a parsable Response-HttpCode. It then
 * either becomes a user-built error response (Error-Code or Error-Message with no Response-Body),
 * or gets a Content-Type, its remaining text fields as headers, and a body. The body comes from
 * text, from a file in the space's public folder, or from the workflow's streamed output. On those
 * body paths, when ResponseProcessingOptions forbids a body, Content-Length is still set but no
 * bytes are written.
 */
using System;
using System.Net;
using System.Net.Http.Headers;
using System.Text;

using Microsoft.FSharp.Core;

using Morph.CSContracts.ApiServer;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models.ApiHttpResponseMappers;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;
using Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ActionExecutors;

public class WorkflowSucceededActionResultExecutor : ResultExecutorBase<WorkflowSucceededActionResult>
{
  private readonly IComputingAgentResolvingService _computingAgentResolvingService;
  private readonly IHttpStreamCopierAdapter _httpStreamCopierAdapter;

  public WorkflowSucceededActionResultExecutor(IComputingAgentResolvingService computingAgentResolvingService, IHttpStreamCopierAdapter httpStreamCopierAdapter, IErrorResponseRenderer errorResponseRenderer) : base(errorResponseRenderer)
  {
    _computingAgentResolvingService = computingAgentResolvingService;
    _httpStreamCopierAdapter = httpStreamCopierAdapter;
  }

  protected override ApiTransactionResult GetTransactionResult(ApiServerContext context, WorkflowSucceededActionResult actionResult)
  {
    // Any status from 200 through 399 counts as success. A 404, for example, yields a workflow
    // failure with the message "Workflow HttpResponse status code set to 404".
    if (context.AdaptedHttpResponse.StatusCode is >= (int)HttpStatusCode.OK and < (int)HttpStatusCode.BadRequest)
    {
      return ApiTransactionResult.Success;
    }
    else
    {
      return ApiTransactionResult.NewWorkflowFailed(new[] { "Workflow HttpResponse status code set to " + context.AdaptedHttpResponse.StatusCode.ToString() });
    }
  }

  public override async Task ExecuteActionAsync(ApiServerContext context, WorkflowSucceededActionResult result, CancellationToken cancellationToken)
  {
    if (result == null) throw new ArgumentNullException(nameof(result));

    // An empty payload means no response content, so only the status becomes 204.
    if (result.Payload.IsNothing)
    {
      context.AdaptedHttpResponse.StatusCode = (int)HttpStatusCode.NoContent;
      return;
    }
    else if (result.Payload is ComputationResultSuccessPayload.Record payload)
    {
      // Runs before the error check, so the status is set on the custom-error path as well. It
      // throws when the code is missing or cannot be parsed.
      SetResponseCode(context, payload);
      // A Response-Body field takes precedence: the error fields are rendered as an error only
      // when no body field exists.
      if (payload.items.ContainsKey("Response-Body") is false && (payload.items.ContainsKey("Error-Code") || payload.items.ContainsKey("Error-Message")))
      {
        await WriteCustomErrorAsync(context, payload, cancellationToken);
        return;
      }
      // The parsed media type is passed on so that a text body can be encoded in its charset.
      var responseContentType = SetMediaTypeHeader(context, payload);
      SetCustomResponseHeaders(context, payload, ApiHttpResponseActionColumNames.ExcludedResponseColumns);
      await SetResponseBody(context, result, cancellationToken, payload, responseContentType);
      return;
    }
    else
    {
      // Any payload other than Nothing or a Record is rejected.
      throw new Exception("Payload expected to be a Record or Nothing");
    }
  }

  public async Task WriteCustomErrorAsync(ApiServerContext context, ComputationResultSuccessPayload.Record payload, CancellationToken cancellationToken)
  {
    // Uses a different exclusion set from the one used for normal responses.
    SetCustomResponseHeaders(context, payload, ApiHttpResponseActionColumNames.ExcludedResponseAndCustomErrorColumns);

    // A field that is missing or is not text becomes an empty string below. For example, a payload
    // with only Error-Message gives the code "" and that message.
    var errorCode = payload.items.TryGetValueOption("Error-Code").OptionBind(x => x.AsTextOrNone());
    var errorMessage = payload.items.TryGetValueOption("Error-Message").OptionBind(x => x.AsTextOrNone());

    var errorResponseData = new UserConstructedErrorResponseData(errorCode.DefaultValue(""), errorMessage.DefaultValue(""));

    await WriteErrorResponseAsync(context, errorResponseData, cancellationToken);
  }

  private async Task SetResponseBody(ApiServerContext context, WorkflowSucceededActionResult result, CancellationToken cancellationToken, ComputationResultSuccessPayload.Record payload, FSharpOption<MediaTypeHeaderValue> responseContentType)
  {
    // With no Response-Body field, only the status and headers set earlier are sent.
    if (payload.items.TryGetValue("Response-Body", out var body) is false)
    {
      return;
    }

    switch (body)
    {
      case ComputationResultRecordValue.Text responseBodyText:
        // Response-Configuration decides whether the text is sent literally or treated as a file
        // path. If ResponseBodyIs is neither Text nor File, nothing is written.
        var responseConfig = HttpResponseActionConfigurationParser.ParseResponseConfig(payload.items.TryGetValueOption("Response-Configuration"), "Response-Configuration");
        if (responseConfig.ResponseBodyIs == ApiServerResponseConfig.ResponseBodyType.Text)
        {
          await SendResponseBodyText(context, result, cancellationToken, responseContentType, responseBodyText);
        }
        else if (responseConfig.ResponseBodyIs == ApiServerResponseConfig.ResponseBodyType.File)
        {
          await SendResponseBodyFile(context, result, cancellationToken, responseConfig, responseBodyText);
        }
        return;
      // A body field holding Nothing sends no content.
      case { IsNothing: true }:
        return;
      case ComputationResultRecordValue.Streamed streamed:
        // A Streamed value means the bytes come from the workflow's output mailbox, not from the
        // record itself.
        await SendResponseBodyStreamed(context, result, cancellationToken);
        return;
      default:
        throw new NotSupportedException();
    }
  }

  private async Task SendResponseBodyStreamed(ApiServerContext context, WorkflowSucceededActionResult result, CancellationToken cancellationToken)
  {
    // The container is disposed on both branches; the stream object inside it is disposed
    // separately only when it is copied.
    using (var dataContainer = await result.OutputDataStorageMailboxReader.GetOutputStream(cancellationToken))
    {
      if (result.ResponseProcessingOptions.ResponseBodyPermitted)
      {
        using (var data = dataContainer.Object)
        {
          var target = context.AdaptedHttpResponse.Body;
          await _httpStreamCopierAdapter.CopyToAsync(data, target, null, 256 * 1024, cancellationToken);
        }
      }
      else
      {
        // With the body suppressed, the response reports only the length of the stored output.
        context.AdaptedHttpResponse.ContentLength = dataContainer.Object.Length;
      }
    }
  }

  private static async Task SendResponseBodyText(ApiServerContext context, WorkflowSucceededActionResult result, CancellationToken cancellationToken, FSharpOption<MediaTypeHeaderValue> responseContentType, ComputationResultRecordValue.Text text)
  {
    // The charset of the parsed Content-Type picks the encoding; "text/plain; charset=utf-16", for
    // example, encodes as UTF-16. With no charset or no Content-Type, UTF-8 is used.
    // Encoding.GetEncoding throws for an unknown charset name.
    var encoding = responseContentType.Match(
        v => v.CharSet != null ? Encoding.GetEncoding(v.CharSet) : Encoding.UTF8,
        () => Encoding.UTF8);

    var responseBody = encoding.GetBytes(text.value);
    // Content-Length comes from the encoded byte count and is set even when the body is then
    // withheld.
    context.AdaptedHttpResponse.ContentLength = responseBody.Length;

    if (result.ResponseProcessingOptions.ResponseBodyPermitted)
    {
      await context.AdaptedHttpResponse.Body.WriteAsync(responseBody, 0, responseBody.Length, cancellationToken);
    }
  }

  private async Task SendResponseBodyFile(ApiServerContext context, WorkflowSucceededActionResult result, CancellationToken cancellationToken, ApiServerResponseConfig responseConfig, ComputationResultRecordValue.Text text)
  {
    try
    {
      // The file-system calls use CancellationToken.None, so a cancelled request does not
      // interrupt the path mapping, the existence check or the cleanup delete.
      var agent = _computingAgentResolvingService.ResolveAgent(context.ServerSpace);
      var filePath = text.value;
      // The body text is a path resolved against the space's public folder.
      filePath = await agent.FileSystem.MapPathAsync(context.ServerSpace.SpaceSettings.PublicFolder, filePath, CancellationToken.None);

      try
      {
        var fileInfo = await agent.FileSystem.GetFileInfoAsync(filePath, CancellationToken.None);
        if (fileInfo.Exists is false)
        {
          // A missing file turns the response into a 404 NOTFOUND error and removes any
          // Content-Disposition header.
          context.AdaptedHttpResponse.StatusCode = 404;
          context.AdaptedHttpResponse.RemoveHeader("Content-Disposition");
          await WriteErrorResponseAsync(context, new ApiServerExecutionErrorResponseData("NOTFOUND", "File not found"), cancellationToken);
          return;
        }

        context.AdaptedHttpResponse.ContentLength = fileInfo.Length;
        if (result.ResponseProcessingOptions.ResponseBodyPermitted)
        {
          using (var fileStream = fileInfo.OpenRead())
          {
            var target = context.AdaptedHttpResponse.Body;
            await _httpStreamCopierAdapter.CopyToAsync(fileStream, target, null, 512 * 1024, cancellationToken);
          }
        }
      }
      finally
      {
        // Runs whether the file was sent, was missing or failed mid-copy, so with
        // DeleteAfterDownload set the mapped file is deleted in each of those cases.
        if (responseConfig.FileDownloadOptions.DeleteAfterDownload)
        {
          await agent.FileSystem.FileDeleteAsync(filePath, CancellationToken.None);
        }
      }
    }
    catch (Exception)
    {
      // Any failure, including one in the mapping or the delete, removes Content-Disposition
      // before the exception propagates.
      context.AdaptedHttpResponse.RemoveHeader("Content-Disposition");
      throw;
    }
  }

  /// <summary>
  /// Every text field whose name is not mapped to true in the exclusion set is written as a header
  /// of the same name. Non-text values are skipped, and a name mapped to false is still written.
  /// </summary>
  private static void SetCustomResponseHeaders(ApiServerContext context, ComputationResultSuccessPayload.Record payload, System.Collections.ObjectModel.ReadOnlyDictionary<string, bool> excludedResponseColumns)
  {
    if (excludedResponseColumns is null) throw new ArgumentNullException(nameof(excludedResponseColumns));

    foreach (var pair in payload.items)
    {
      bool isExcluded;
      if (excludedResponseColumns.TryGetValue(pair.Key, out isExcluded) && isExcluded)
      {
        continue;
      }

      switch (pair.Value)
      {
        case ComputationResultRecordValue.Text text:
          context.AdaptedHttpResponse.SetHeader(pair.Key, text.value);
          break;
      }
    }
  }

  /// <summary>
  /// Only a text field that parses as a media type sets the response ContentType, written in its
  /// normalised ToString form. A missing, non-text or unparsable value leaves the response
  /// untouched and returns None, because a failed TryParse leaves the variable null.
  /// </summary>
  private static FSharpOption<MediaTypeHeaderValue> SetMediaTypeHeader(ApiServerContext context, ComputationResultSuccessPayload.Record payload)
  {
    MediaTypeHeaderValue mediaTypeHeaderValue = null;
    if (payload.items.TryGetValue("Content-Type", out var responseContentTypeValue))
    {
      if (responseContentTypeValue is ComputationResultRecordValue.Text text)
      {
        if (MediaTypeHeaderValue.TryParse(text.value, out mediaTypeHeaderValue))
        {
          context.AdaptedHttpResponse.ContentType = mediaTypeHeaderValue.ToString();
        }
      }
    }

    return mediaTypeHeaderValue.SomeIfNotNull();
  }

  private static void SetResponseCode(ApiServerContext context, ComputationResultSuccessPayload.Record payload)
  {
    // Response-HttpCode must be a text value holding an integer; "201", for example, sets status
    // 201. A missing field, a non-text value or text such as "OK" reaches the throw below.
    if (payload.items.TryGetValue("Response-HttpCode", out var responseHttpCodeValue) && responseHttpCodeValue is ComputationResultRecordValue.Text responseHttpCode)
    {
      if (int.TryParse(responseHttpCode.value, out var httpStatusCode))
      {
        context.AdaptedHttpResponse.StatusCode = httpStatusCode;
        return;
      }
    }
    throw new Exception("Response-HttpCode is missing or has a wrong value");
  }
}
