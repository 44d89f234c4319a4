/*
 * Handles one incoming custom API request. It resolves the module's space, builds an anonymous
 * API-call initiator context and a transaction details builder, and runs the middleware pipeline
 * with them. Cancellation and other exceptions are recorded as the transaction result. For other
 * exceptions it also tries to write a 500 response rendered with the module's error handling
 * options. In every case the finally block marks out-of-range status codes as failed, fills in a
 * plain input set if none was set, then builds the transaction and enqueues it as an event. Errors
 * while writing the error response or building the transaction are only logged.
 */
using System;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Disposable;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiMiddleware;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;
using Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters;
using System.Text;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer;

public class CustomApiServerEngine : ICustomApiServerEngine
{
    private readonly ISpacesService _spacesService;
    private readonly IEventBusPipe<CustomApiServerEngine> _eventBusPipe;
    private readonly IServiceProvider _serviceProvider;
    private readonly ICustomApiMiddlewarePipelineExecutor _customApiMiddlewarePipelineExecutor;
    private readonly IIncomingHttpRequestDecomposer _incomingHttpRequestDecomposer;
    private readonly IErrorResponseRenderer _errorResponseRenderer;
    private readonly IInitiatorContextFactory _initiatorContextFactory;

    public CustomApiServerEngine(
        ISpacesService spacesService,
        IEventBusPipe<CustomApiServerEngine> eventBusPipe,
        IServiceProvider serviceProvider,
        ICustomApiMiddlewarePipelineExecutor customApiMiddlewarePipelineExecutor,
        IIncomingHttpRequestDecomposer incomingHttpRequestDecomposer, 
        IErrorResponseRenderer errorResponseRenderer, 
        IInitiatorContextFactory initiatorContextFactory)
    {
        _spacesService = spacesService;
        _eventBusPipe = eventBusPipe;
        _serviceProvider = serviceProvider;
        _customApiMiddlewarePipelineExecutor = customApiMiddlewarePipelineExecutor;
        _incomingHttpRequestDecomposer = incomingHttpRequestDecomposer;
        _errorResponseRenderer = errorResponseRenderer;
        _initiatorContextFactory = initiatorContextFactory;
    }

    public async Task ExecuteRequestAsync(
        IAdaptedHttpRequest adaptedHttpRequest,
        IAdaptedHttpResponse adaptedHttpResponse,
        IDisposableChain disposableChain,
        ApiServerModule apiServerModule,
        string urlSegment,
        ClaimsPrincipal claimsPrincipal,
        CancellationToken cancellationToken)
    {
        // A missing space throws here, before the try block, so no transaction event is sent for
        // that request.
        var spaceOption = _spacesService.TryGetSpace(apiServerModule.SpaceName);
        var space = spaceOption.ValueOrThrowException("Space not found");

        // The request's User-Agent header is stored as the detail of the API call initiator.
        var startType = InitiatorType.NewAPICall(new APICallInitiatorDetail(adaptedHttpRequest.Headers.UserAgent.ToString()));

        // The request runs as system with anonymous authentication. Client versions are None, and
        // the remote address and local flag come from the request.
        var initiatorContext = _initiatorContextFactory.SystemWithSpecialAuthentication(startType, InitiatorAuthentication.Anonymous,
            new ClientDetails(FSharpOption<Version>.None, FSharpOption<Version>.None, adaptedHttpRequest.RemoteIpAddress, adaptedHttpRequest.IsLocalRequest,
                ClientSupportedFeatures.None()));
        // The start time is taken in UTC when the builder is created, before the pipeline runs.
        var apiServerTransactionDetailsBuilder =
            new ApiServerTransactionDetailsBuilder(apiServerModule.SpaceName, urlSegment, DateTime.UtcNow);


        apiServerTransactionDetailsBuilder.SetAdaptedRequest(adaptedHttpRequest);

        var context = new ApiServerContext(initiatorContext, adaptedHttpRequest, adaptedHttpResponse,
            space, apiServerTransactionDetailsBuilder, disposableChain, _serviceProvider,
            apiServerModule.Environment.Settings, apiServerModule.Endpoints, urlSegment, claimsPrincipal);

        try
        {
            await _customApiMiddlewarePipelineExecutor.ExecuteAsync(context, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            // A cancelled request gets no error body; the status code stays as it was.
            apiServerTransactionDetailsBuilder.TrySetResultType(ApiTransactionResult.Cancelled);
        }
        catch (Exception ex)
        {
            apiServerTransactionDetailsBuilder.TrySetResultType(ApiTransactionResult.NewFailed(ex.Message));
            try
            {
                // The status is set before rendering, so the response reports 500 even when the
                // renderer returns None and no body is written.
                context.AdaptedHttpResponse.StatusCode = 500;
                var error = _errorResponseRenderer.Render(new ApiServerExecutionErrorResponseData("EXCEPTION", ex.Message),
                    context.EnvironmentSettings.ErrorHandlingOptions);

                if (error.IsSome())
                {
                    context.AdaptedHttpResponse.SetHeader("Content-Type", error.Value.ContentType);
                    var bytes = Encoding.UTF8.GetBytes(error.Value.Body);
                    // Content length is the UTF-8 byte count, not the character count; for
                    // example, "é" is 2 bytes.
                    context.AdaptedHttpResponse.ContentLength = bytes.Length;
                    await context.AdaptedHttpResponse.Body.WriteAsync(bytes, 0, bytes.Length, cancellationToken);
                }
                // Returning from the catch still runs the finally block, so the transaction is
                // built and enqueued on this path as well.
                return;
            }
            catch (Exception internalEx)
            {
                // The request still completes normally here, since the secondary error is only
                // logged.
                _eventBusPipe.LogException(internalEx, "Custom api server unhandled error");
                //ignore, we tried "best effort"
            }
        }
        finally
        {
            try
            {
                // Any status below 200 or at least 400, such as 404 or 500, marks the transaction
                // as failed.
                if (context.AdaptedHttpResponse.StatusCode < 200 || context.AdaptedHttpResponse.StatusCode >= 400)
                {
                    apiServerTransactionDetailsBuilder.TrySetResultType(ApiTransactionResult.NewFailed("HttpResponse status code set to " + context.AdaptedHttpResponse.StatusCode));
                }


                // A middleware may already have set an input set; only when none was set is a
                // plain record built from the raw request.
                apiServerTransactionDetailsBuilder.InputSet.MatchNone(() =>
                {
                    apiServerTransactionDetailsBuilder.SetInputSet(_incomingHttpRequestDecomposer.BuildPlainRequestDataRecord(context.InitiatorContext, context.AdaptedHttpRequest));
                });

                // Both building and enqueueing sit inside this try, so a failure here is logged
                // and never reaches the caller.
                var result = apiServerTransactionDetailsBuilder.Build(context.InitiatorContext);
                _eventBusPipe.EnqueueEvent(new CustomApiServerTransactionOccuredEvent(result));
            }
            catch (Exception internalEx)
            {
                _eventBusPipe.LogException(internalEx, "Custom api server unhandled error during transaction build");
                //ignore, we tried "best effort"
            }
        }
    }
}
