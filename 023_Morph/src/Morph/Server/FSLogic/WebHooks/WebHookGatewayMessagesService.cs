/*
 * Exposes the gateway message operations as Tasks. Each public method packs its arguments and this
 * instance into a dedicated flow object and runs it through TplPrimitives.runAsTask. The flow then
 * does the work and reaches this class's internal fields through that instance. The internal
 * helper turns gateway message DTOs into decrypted envelopes using a supplied message client.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using App.Connectors;
using IcedTasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.WebHook.ApiModels;
using Morph.WebHook.Client;
using Ply;

namespace Morph.Server.FSLogic.WebHooks
{
  /// <synopsis>
  ///   Consumes WebHook messages via the WebHook Gateway.
  /// </synopsis>
  [Serializable]
  public partial class WebHookGatewayMessagesService : IWebHookGatewayMessagesService
  {
    /// <inheritdoc />
    public Task<bool> HasPendingMessagesAsync(string webHookEndpointId, CancellationToken cancellationToken)
    {
      // Passing this gives the flow access to the internal dependencies below; the cancellation
      // token goes to the flow unchanged.
      return TplPrimitives.runAsTask<bool>(new HasPendingMessagesFlow(this, webHookEndpointId, cancellationToken));
    }

    public Task<string[]> GetWebHooksWithUnprocessedMessagesAsync(CancellationToken cancellationToken)
    {
      return TplPrimitives.runAsTask<string[]>(new UnprocessedWebHooksFlow(this, cancellationToken));
    }

    /// <inheritdoc cref="IWebHookGatewayMessagesService" />
    public Task<WebHookGetMessagesResponse> GetMessagesAsync(WebHookGetMessagesRequest request, GatewayEndpointLink gatewayEndpointLink, CancellationToken cancellationToken)
    {
      // The gateway endpoint link and request go to the flow as given; the returned Task completes
      // when the flow does.
      return TplPrimitives.runAsTask<WebHookGetMessagesResponse>(new GetMessagesFlow(this, request, gatewayEndpointLink, cancellationToken));
    }

    /// <inheritdoc cref="IWebHookGatewayMessagesService" />
    public Task<AcknowledgeMessagesResult> AcknowledgeMessagesAsync(WebHookAcknowledgeMessagesRequest request, GatewayEndpointLink gatewayEndpointLink, CancellationToken cancellationToken)
    {
      return TplPrimitives.runAsTask<AcknowledgeMessagesResult>(new AcknowledgeMessagesFlow(this, request, gatewayEndpointLink, cancellationToken));
    }

    #region Internals

    /// <summary>
    /// These dependencies are internal so the flow objects, which receive this instance, can use
    /// them.
    /// </summary>
    internal IWebHookGatewayMessagesStatsService webHookStatsService;
    internal ITTLConcurrentDictionary<string, DateTime> popRateRetryAfterDictionary;
    internal IAsyncNamedLock<string> namedLock;
    internal IWebHookApiClientFactory apiClientFactory;
    internal TimeSpan maxRetryAfterCachingDuration;

    /// <summary>
    /// SeqModule.Map is lazy, and ArrayModule.OfSeq forces it, so every message is decrypted with
    /// the given client before this method returns. Envelopes keep the input order. Example: three
    /// DTOs yield a three-element array, and an empty input yields an empty array.
    /// </summary>
    internal WebHookMessageEnvelope[] DecryptAndExtractDataFromMessagesDto(
      IEnumerable<MessageDto> messages,
      IMessageClient client)
    {
      return ArrayModule.OfSeq(SeqModule.Map<MessageDto, WebHookMessageEnvelope>(new DecryptMessageMapper(client), messages));
    }

    #endregion
  }
}
