using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Disposable;
using Morph.Server.BusinessLogic.Services.CustomApiServer;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionExecutors;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiMiddleware;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.BusinessLogic.Services.CustomRouting;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;
using Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters;
using Morph.Server.WebConsole.Middleware.CustomApiServer;
using Xunit;

namespace Morph.Tests.Server;

// A request to a space's custom API server goes through the server's middleware pipeline: the
// routing stage matches the URL segment and method against the module's compiled endpoints, and
// either hands the routed endpoint to the execution stage or ends the request with the match error.
public class CustomApiServerRoutingTests
{
    public class Space : DispatchProxy
    {
        protected override object Invoke(MethodInfo targetMethod, object[] args) =>
            targetMethod.Name is "get_Name" or "get_NameNormalized" ? "sales" : throw new NotSupportedException(targetMethod.Name);
    }

    // Stands for the workflow run: it records the endpoint the request was routed to.
    private sealed class RecordingEndpointHandler : IApiServerRoutedEndpointHandler
    {
        public ApiServerRoutedEndpoint Routed;

        public Task<IApiServerActionResult> HandleAsync(ApiServerContext context, ApiServerRoutedEndpoint endpoint, CancellationToken token)
        {
            Routed = endpoint;
            return Task.FromResult<IApiServerActionResult>(new NoContentActionResult());
        }
    }

    private static readonly IServerSpace SalesSpace = DispatchProxy.Create<IServerSpace, Space>();

    private static readonly ApiServerEnvironmentSettings Settings = new("api", "/spaces/sales/api",
        new CustomApiErrorHandlingOptions(true, true, ErrorResponseFormat.Json), RequestSamples.None, EndpointEditing.Enabled,
        AuthenticationMode.None, DocumentVersion.GenerateNew(), new ApiEnvironmentDocumentInfoEditor(DateTime.UtcNow),
        new ApiProxyOptions(ProxyHeadersHandling.Off));

    // The module as the server builds it from compiled endpoint files: name, path and methods.
    private static Task<ApiServerModule> Module(params (string name, string url, string[] methods)[] endpoints)
    {
        var parser = new CustomApiRouteParser();
        var compiler = new ApiServerHttpMethodHandlerCompiler(parser);
        var compiled = endpoints.Select(e =>
        {
            var methods = e.methods.Select(m => new HttpActionMethodBindingConfiguration(m, "", StartupModule.Default(), Array.Empty<ParameterBinding>())).ToArray();
            var configuration = new ApiServerEndpointConfiguration(new ApiServerEndpointDefinition(ApiEndpointId.GenerateNew(), e.name, e.url),
                CustomApiEndpointToggle.Enabled, new ApiEndpointHandlerConfiguration(methods, FSharpOption<string>.Some(e.name + ".morph")),
                DocumentVersion.GenerateNew(), new ApiEndpointDocumentInfoEditor(DateTime.UtcNow));
            var route = ((CustomRouteParseResult.Ok)parser.Parse(e.url)).route;
            return EndpointCompilationResult.NewOk(new ApiEndpointCompiledModel(configuration,
                methods.Select(m => compiler.BuildHandler(configuration, m)).ToArray(), FSharpOption<string>.Some("/spaces/sales/api/" + e.name + ".morph"), route));
        }).ToArray();
        return new ApiServerModuleBuilder(null, new ApiEndpointCrossLinkFinder(), parser).BuildFor(SalesSpace,
            new ApiServerEnvironment(Settings, EndpointsLocationPath.NewEndpointsLocationPath("/spaces/sales/api")),
            new MassEndpointCompilationResult(compiled, Array.Empty<Exception>()), ODataEndpointsCollection.Empty);
    }

    private static async Task<(int status, string body, HttpResponse response)> Send(ApiServerModule module, RecordingEndpointHandler handler, string method, string urlSegment)
    {
        var services = new ServiceCollection()
            .AddSingleton<IErrorResponseRenderer, ErrorResponseRenderer>()
            .AddSingleton<IApiServerActionResultExecutor<ErrorActionResult>, ErrorActionResultExecutor>()
            .AddSingleton<IApiServerActionResultExecutor<NoContentActionResult>, NoContentActionResultExecutor>()
            .AddSingleton<ICustomRouteMatchHandler<CustomRouteMatchError.EndpointNotFound>, EndpointNotFoundMatchHandler>()
            .AddSingleton<ICustomRouteMatchHandler<CustomRouteMatchError.MethodNotAllowed>, MethodNotAllowedMatchHandler>()
            .AddSingleton<ICustomRouteMatchHandler<CustomRouteMatchError.FoundMultipleEndpoints>, FoundMultipleEndpointsMatchHandler>()
            .BuildServiceProvider();
        var pipeline = new ApiMiddlewarePipelineExecutor(null, new ICustomApiServerMiddleware[]
        {
            new CustomApiEndpointExecutionMiddleware(handler),
            new CustomApiRoutingMiddleware(new CustomApiServerEndpointMatchFinder()),
        });

        var http = new DefaultHttpContext();
        http.Request.Method = method;
        http.Response.Body = new MemoryStream();
        var request = new AdaptedHttpRequest(http.Request, IPAddress.Loopback, new AdaptedHeaderDictionary(new Dictionary<string, StringValues>()),
            new AdaptedQueryCollection(new Dictionary<string, StringValues>()), Stream.Null, true);
        var context = new ApiServerContext(new InitiatorContext(null, null, ClientDetails.None(), null, null, null, null), request,
            new AdaptedHttpResponse(http.Response, true), SalesSpace, new ApiServerTransactionDetailsBuilder("sales", urlSegment, DateTime.UtcNow),
            new DisposableChain(), services, Settings, module.Endpoints, module.ODataEndpoints, urlSegment, new ClaimsPrincipal());

        await pipeline.ExecuteAsync(context, CancellationToken.None);
        return (http.Response.StatusCode, System.Text.Encoding.UTF8.GetString(((MemoryStream)http.Response.Body).ToArray()), http.Response);
    }

    [Fact]
    public async Task A_request_is_routed_to_the_endpoint_whose_path_matches_with_its_route_parameters()
    {
        var module = await Module(("orders", "orders", new[] { "GET", "POST" }), ("order", "orders/{id}", new[] { "GET" }));
        var handler = new RecordingEndpointHandler();

        var routed = await Send(module, handler, "GET", "orders/42/");

        Assert.Equal(204, routed.status);
        Assert.Equal("order", handler.Routed.EndpointDefinition.Value.EndpointName);
        Assert.Equal("/spaces/sales/api/order.morph", handler.Routed.FullProjectPath);
        var parameter = Assert.Single(handler.Routed.MatchedParameters.ParametersMatch);
        Assert.Equal(("id", "42"), (parameter.ParameterName, parameter.ParameterValue));

        var missing = await Send(module, handler = new RecordingEndpointHandler(), "GET", "customers");

        Assert.Equal(404, missing.status);
        Assert.Contains("NOTFOUND", missing.body);
        Assert.Null(handler.Routed);
    }

    // A literal path wins over a path parameter for the same method; a method the path does not
    // serve is refused with the methods it does.
    [Fact]
    public async Task A_literal_path_wins_over_a_parameter_and_an_unserved_method_is_refused_with_the_allowed_ones()
    {
        var module = await Module(("order", "orders/{id}", new[] { "GET", "DELETE" }), ("latest", "orders/latest", new[] { "GET" }));
        var handler = new RecordingEndpointHandler();

        await Send(module, handler, "GET", "orders/latest");
        Assert.Equal("latest", handler.Routed.EndpointDefinition.Value.EndpointName);
        Assert.Empty(handler.Routed.MatchedParameters.ParametersMatch);

        var refused = await Send(module, handler = new RecordingEndpointHandler(), "PUT", "orders/7");
        Assert.Equal(405, refused.status);
        Assert.Equal("GET, DELETE", refused.response.Headers["Allow"].ToString());
        Assert.Null(handler.Routed);
    }

    // An endpoint that shares the GET of its path with one endpoint and the POST with another conflicts with
    // both, and each of them with it.
    [Fact]
    public async Task An_endpoint_sharing_two_methods_of_its_path_with_two_others_conflicts_with_both()
    {
        var module = await Module(("orders", "orders", new[] { "GET", "POST" }), ("list", "orders", new[] { "GET" }), ("add", "orders", new[] { "POST" }));
        string[] Conflicts(string name) => module.Endpoints.Items.Single(e => e.Definition.EndpointName == name)
            .CrossLinks.SameURLPathEndpoints.Select(d => d.EndpointName).OrderBy(n => n).ToArray();

        Assert.Equal(new[] { "add", "list" }, Conflicts("orders"));
        Assert.Equal(new[] { "orders" }, Conflicts("list"));
        Assert.Equal(new[] { "orders" }, Conflicts("add"));
    }
}
