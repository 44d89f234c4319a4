using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.WebHook.ApiModels;
using Morph.WebHook.ApiModels.Exceptions;
using Morph.WebHook.Client;
using Ply;

namespace Morph.Server.FSLogic.WebHooks
{
  /// <summary>
  /// The flows of the gateway messages service: each builds the messages client of the gateway (the factory refuses
  /// when no gateway is configured) and asks it; reads of one endpoint run one at a time (its named lock), an
  /// endpoint the gateway told to retry later is answered TooManyRequests until then, an endpoint the gateway does not
  /// know is WebhookEndpointNotFound, and the usage of each read and acknowledgement is kept for the run session that asked.
  /// </summary>
  public partial class WebHookGatewayMessagesService
  {
    public WebHookGatewayMessagesService(IWebHookGatewayMessagesStatsService webHookStatsService, ITTLConcurrentDictionary<string, DateTime> popRateRetryAfterDictionary,
      IAsyncNamedLock<string> namedLock, IWebHookApiClientFactory apiClientFactory)
    {
      this.webHookStatsService = webHookStatsService;
      this.popRateRetryAfterDictionary = popRateRetryAfterDictionary;
      this.namedLock = namedLock;
      this.apiClientFactory = apiClientFactory;
      this.maxRetryAfterCachingDuration = TimeSpan.FromMinutes(5);
    }

    private static Ply<T> Await<T>(Task<T> task)
    {
      TaskAwaiter<T> awaiter = task.GetAwaiter();
      return TplPrimitives.Binder<T>.Await<TaskAwaiter<T>, T>(ref awaiter, FSharpFunc<Unit, Ply<T>>.FromConverter(_ => new Ply<T>(awaiter.GetResult())));
    }

    private static void SaveUsage(string sessionId, Action<Guid> save)
    {
      if (Guid.TryParse(sessionId, out var runSessionId)) save(runSessionId);
    }

    internal sealed class HasPendingMessagesFlow : FSharpFunc<Unit, Ply<bool>>
    {
      private readonly WebHookGatewayMessagesService service;
      private readonly string webHookEndpointId;
      private readonly CancellationToken cancellationToken;

      internal HasPendingMessagesFlow(WebHookGatewayMessagesService service, string webHookEndpointId, CancellationToken cancellationToken)
      {
        this.service = service;
        this.webHookEndpointId = webHookEndpointId;
        this.cancellationToken = cancellationToken;
      }

      public override Ply<bool> Invoke(Unit unitVar) => Await(this.RunAsync());

      private async Task<bool> RunAsync()
      {
        var (client, _) = this.service.apiClientFactory.BuildMessagesApiClient();
        var response = await client.HasMessagesAsync(this.webHookEndpointId, this.cancellationToken).ConfigureAwait(false);
        return response != null && response.MessageFound;
      }
    }

    internal sealed class UnprocessedWebHooksFlow : FSharpFunc<Unit, Ply<string[]>>
    {
      private readonly WebHookGatewayMessagesService service;
      private readonly CancellationToken cancellationToken;

      internal UnprocessedWebHooksFlow(WebHookGatewayMessagesService service, CancellationToken cancellationToken)
      {
        this.service = service;
        this.cancellationToken = cancellationToken;
      }

      public override Ply<string[]> Invoke(Unit unitVar) => Await(this.RunAsync());

      private async Task<string[]> RunAsync()
      {
        var (client, _) = this.service.apiClientFactory.BuildMessagesApiClient();
        var webHooks = await client.GetWebHooksAsync(this.cancellationToken).ConfigureAwait(false);
        return (webHooks?.Data ?? new System.Collections.Generic.List<WebHookResponseDto>()).Where(x => x.MessagesNotProcessed > 0).Select(x => x.Id).ToArray();
      }
    }

    internal sealed class GetMessagesFlow : FSharpFunc<Unit, Ply<WebHookGetMessagesResponse>>
    {
      private readonly WebHookGatewayMessagesService service;
      private readonly WebHookGetMessagesRequest request;
      private readonly GatewayEndpointLink link;
      private readonly CancellationToken cancellationToken;

      internal GetMessagesFlow(WebHookGatewayMessagesService service, WebHookGetMessagesRequest request, GatewayEndpointLink link, CancellationToken cancellationToken)
      {
        this.service = service;
        this.request = request;
        this.link = link;
        this.cancellationToken = cancellationToken;
      }

      public override Ply<WebHookGetMessagesResponse> Invoke(Unit unitVar) => Await(this.RunAsync());

      private async Task<WebHookGetMessagesResponse> RunAsync()
      {
        var endpointId = this.link.WebHookEndpointId;
        using var _ = await this.service.namedLock.LockAsync(endpointId, this.cancellationToken).ConfigureAwait(false);
        if (this.service.popRateRetryAfterDictionary.TryGetValue(endpointId, out var retryAfter) && retryAfter > DateTime.UtcNow)
        {
          return WebHookGetMessagesResponse.TooManyRequests;
        }

        var (client, _) = this.service.apiClientFactory.BuildMessagesApiClient();
        try
        {
          var response = await client.GetMessagesAsync(endpointId, this.link.WebHookSecretKey, this.request.Limit, this.request.PeekOnly, this.cancellationToken).ConfigureAwait(false);
          var envelopes = this.service.DecryptAndExtractDataFromMessagesDto(response?.Data ?? new System.Collections.Generic.List<MessageDto>(), client);
          SaveUsage(this.request.SessionId, id => this.service.webHookStatsService.SaveRequestInfo(id,
            new RequestedMessagesUsageData(endpointId, this.request.Limit, envelopes.Length, false)));
          return WebHookGetMessagesResponse.NewOK(envelopes);
        }
        catch (RateLimitExceededException ex)
        {
          // The gateway says when to ask again (kept no longer than the caching limit); a spent pop rate is
          // TooManyRequests, any other spent quota QuotaExceeded.
          var now = DateTime.UtcNow;
          var retryAt = now + (ex.RetryAfterDiff > TimeSpan.Zero ? ex.RetryAfterDiff : TimeSpan.Zero);
          var keepUntil = retryAt < now + this.service.maxRetryAfterCachingDuration ? retryAt : now + this.service.maxRetryAfterCachingDuration;
          this.service.popRateRetryAfterDictionary.AddOrUpdate(endpointId, retryAt, keepUntil);
          SaveUsage(this.request.SessionId, id => this.service.webHookStatsService.SaveRequestInfo(id,
            new RequestedMessagesUsageData(endpointId, this.request.Limit, 0, true)));
          return ex.QuotaExceeded is Metric.ApiCallPollPop or Metric.ApiCallPollPeek
            ? WebHookGetMessagesResponse.TooManyRequests
            : WebHookGetMessagesResponse.QuotaExceeded;
        }
        catch (NotFoundException ex)
        {
          throw new WebhookEndpointNotFound(endpointId, ex);
        }
      }
    }

    internal sealed class AcknowledgeMessagesFlow : FSharpFunc<Unit, Ply<AcknowledgeMessagesResult>>
    {
      private readonly WebHookGatewayMessagesService service;
      private readonly WebHookAcknowledgeMessagesRequest request;
      private readonly GatewayEndpointLink link;
      private readonly CancellationToken cancellationToken;

      internal AcknowledgeMessagesFlow(WebHookGatewayMessagesService service, WebHookAcknowledgeMessagesRequest request, GatewayEndpointLink link,
        CancellationToken cancellationToken)
      {
        this.service = service;
        this.request = request;
        this.link = link;
        this.cancellationToken = cancellationToken;
      }

      public override Ply<AcknowledgeMessagesResult> Invoke(Unit unitVar) => Await(this.RunAsync());

      private async Task<AcknowledgeMessagesResult> RunAsync()
      {
        var acknowledgments = this.request.Acknowledgments ?? Array.Empty<WebHookMessageAcknowledgment>();
        var markRequest = new MarkMessageRequest
        {
          Messages = acknowledgments.Select(x => new MessageAcknowledged
          {
            MessageId = x.MessageId,
            Result = x.AcknowledgmentSignal == AcknowledgmentSignal.Ack ? AcknowledgedResult.Ack : AcknowledgedResult.Nack,
          }).ToArray(),
        };
        var (client, _) = this.service.apiClientFactory.BuildMessagesApiClient();
        MarkResponse response;
        try
        {
          response = await client.MarkMessagesAsync(this.link.WebHookEndpointId, this.link.WebHookSecretKey, markRequest, this.cancellationToken).ConfigureAwait(false);
        }
        catch (NotFoundException ex)
        {
          throw new WebhookEndpointNotFound(this.link.WebHookEndpointId, ex);
        }
        SaveUsage(this.request.SessionId, id => this.service.webHookStatsService.SaveConfirmationInfo(id,
          new ConfirmationMessagesUsageData(this.link.WebHookEndpointId, acknowledgments.Length, acknowledgments.Count(x => x.AcknowledgmentSignal == AcknowledgmentSignal.Ack))));
        return AcknowledgeResultDtoMapper.MapFromDto(response);
      }
    }

    /// <summary>Opens each message's payload with the messages client; a message that does not open carries its error.</summary>
    internal sealed class DecryptMessageMapper : FSharpFunc<MessageDto, Morph.FSContracts.WebHookMessageEnvelope>
    {
      private readonly IMessageClient client;

      internal DecryptMessageMapper(IMessageClient client)
      {
        this.client = client;
      }

      public override Morph.FSContracts.WebHookMessageEnvelope Invoke(MessageDto message) =>
        AcknowledgeResultDtoMapper.ToModel(message, FSharpFunc<MessageDto, ApiGatewayPayload>.FromConverter(this.client.DecryptPayload<ApiGatewayPayload>));
    }
  }
}
