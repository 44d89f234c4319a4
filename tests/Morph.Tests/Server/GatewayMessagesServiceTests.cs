using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.WebHooks;
using Morph.WebHook.ApiModels;
using Morph.WebHook.ApiModels.Exceptions;
using Morph.WebHook.Client;
using Xunit;

namespace Morph.Tests.Server;

// The gateway messages service reads an endpoint's messages through the gateway's messages client: an endpoint the
// gateway told to come back later (its pop rate spent) is answered TooManyRequests without asking the gateway again
// until then; an endpoint the gateway does not know is WebhookEndpointNotFound.
public class GatewayMessagesServiceTests
{
    private sealed class Gateway : IMessageClient
    {
        public int Reads;
        public Exception Failure = null!;
        public Task<HasMessagesResponse> HasMessagesAsync(string webHookId, CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task<ListResponseDto<WebHookResponseDto>> GetWebHooksAsync(CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task<MessagesResponse> GetMessagesAsync(string webHookId, string webHookSecretKey, int limit, bool peekOnly, CancellationToken cancellationToken)
        {
            Reads++;
            throw Failure;
        }
        public Task<MarkResponse> MarkMessagesAsync(string webHookId, string webHookSecretKey, MarkMessageRequest request, CancellationToken cancellationToken) =>
            throw new NotSupportedException();
    }

    private sealed class Factory : IWebHookApiClientFactory
    {
        public Gateway Gateway = new();
        public Tuple<IMessageClient, string> BuildMessagesApiClient() => Tuple.Create<IMessageClient, string>(Gateway, "tenant");
        public Tuple<IWebHookClient, string> BuildWebHookApiClient() => throw new NotSupportedException();
        public Tuple<IWebSpaceClient, string> BuildWebSpacesApiClient() => throw new NotSupportedException();
        public IWebTaskClient BuildWebTasksApiClient(string tenantId) => throw new NotSupportedException();
        public IWebSpaceUserClient BuildWebUsersClient(string tenantId) => throw new NotSupportedException();
        public Tuple<IWebTaskExecutionClient, string> BuildWebTaskExecutionClient() => throw new NotSupportedException();
        public Tuple<IClientClient, string, ConnectionConfiguration> BuildTenantApiClient() => throw new NotSupportedException();
    }

    private static (WebHookGatewayMessagesService, Gateway) Service()
    {
        var factory = new Factory();
        var stats = new WebHookGatewayMessagesStatsService(new TTLConcurrentDictionary<Guid, GatewayMessagesUsage>(), TimeSpan.FromMinutes(1));
        return (new WebHookGatewayMessagesService(stats, new TTLConcurrentDictionary<string, DateTime>(), new AsyncNamedLock<string>(), factory), factory.Gateway);
    }

    [Fact]
    public async Task A_spent_pop_rate_is_answered_until_the_retry_time_and_an_unknown_endpoint_is_not_found()
    {
        var (service, gateway) = Service();
        var request = new WebHookGetMessagesRequest(10, false, Guid.NewGuid().ToString());
        var link = new GatewayEndpointLink("hook-1", "secret");
        gateway.Failure = new RateLimitExceededException(Metric.ApiCallPollPop, DateTime.UtcNow.AddMinutes(1), DateTime.UtcNow);

        var first = await service.GetMessagesAsync(request, link, CancellationToken.None);
        var second = await service.GetMessagesAsync(request, link, CancellationToken.None);

        Assert.True(first.IsTooManyRequests && second.IsTooManyRequests);
        Assert.Equal(1, gateway.Reads);

        gateway.Failure = new NotFoundException();
        await Assert.ThrowsAsync<WebhookEndpointNotFound>(() => service.GetMessagesAsync(request, new GatewayEndpointLink("hook-2", "secret"), CancellationToken.None));
    }
}
