using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Xunit;

namespace Morph.Tests.Server;

// A gateway endpoint as the console shows it: an endpoint given no authentication, kind or push action is an
// open regular endpoint that does nothing on a push; operation results tell their case.
public class GatewayEndpointModelTests
{
    [Fact]
    public void Endpoint_defaults_and_operation_results_tell_their_case()
    {
        var metrics = new WebHookEndpointMetrics(2, 1, 10, FSharpOption<DateTime>.None, FSharpOption<DateTime>.None);
        var endpoint = new WebHookEndpoint("ep-1", "Orders", "https://gw/ep-1", "t-1", "****ab", DateTime.UtcNow, metrics, null, null, null);

        Assert.True(endpoint.Authentication.IsNone);
        Assert.True(endpoint.WebHookType.IsRegularWebhook);
        Assert.True(endpoint.OnPushReceivedAction.IsNothing);

        var byHeader = Assert.IsType<EndpointAuthentication.ByHeader>(EndpointAuthentication.NewByHeader("X-Key", "s3"));
        Assert.Equal("X-Key", byHeader.HeaderName);

        var refused = GatewayOperationResult<WebHookEndpoint>.NewValidationError(new[] { new ValidationError("Name", new[] { "required" }) });
        Assert.True(refused.IsValidationError);
        Assert.Equal("Name", Assert.IsType<GatewayOperationResult<WebHookEndpoint>.ValidationError>(refused).Errors[0].Field);
        Assert.Same(endpoint, Assert.IsType<GatewayOperationResult<WebHookEndpoint>.Ok>(GatewayOperationResult<WebHookEndpoint>.NewOk(endpoint)).Result);
    }
}
