/*
 * Handles one incoming request for a custom API module. It resolves the module's space, builds an
 * ApiServerContext with an anonymous API-call initiator and a transaction details builder, then
 * runs the middleware pipeline over that context. Cancellation and exceptions are caught and
 * written to the shared builder as the transaction result, and any other exception also gets a 500
 * error body. The finally step turns the builder into a transaction event on the event bus, so the
 * pipeline, the error path and the recording step all share that builder.
 */
using System;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Disposable;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiMiddleware;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;
using Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    /// <inheritdoc cref="IApiRequestEngine" />
    public class ApiRequestEngine : IApiRequestEngine
    {
        private readonly ISpacesService _spacesService;
        private readonly IEventBusPipe<ApiRequestEngine> _eventBusPipe;
        private readonly IServiceProvider _serviceProvider;
        private readonly IApiMiddlewarePipelineExecutor _pipelineExecutor;
        private readonly IIncomingHttpRequestDecomposer _incomingHttpRequestDecomposer;
        private readonly IErrorResponseRenderer _errorResponseRenderer;
        private readonly IInitiatorContextFactory _initiatorContextFactory;

        public ApiRequestEngine(
            ISpacesService spacesService,
            IEventBusPipe<ApiRequestEngine> eventBusPipe,
            IServiceProvider serviceProvider,
            IApiMiddlewarePipelineExecutor pipelineExecutor,
            IIncomingHttpRequestDecomposer incomingHttpRequestDecomposer,
            IErrorResponseRenderer errorResponseRenderer,
            IInitiatorContextFactory initiatorContextFactory)
        {
            _spacesService = spacesService;
            _eventBusPipe = eventBusPipe;
            _serviceProvider = serviceProvider;
            _pipelineExecutor = pipelineExecutor;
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
            ClaimsPrincipal? claimsPrincipal,
            CancellationToken cancellationToken)
        {
            // This runs before the try block, so any exception raised while building the context,
            // including from the space lookup, goes straight to the caller and no transaction
            // event is enqueued.
            var context = BuildContext(
                adaptedHttpRequest,
                adaptedHttpResponse,
                disposableChain,
                apiServerModule,
                urlSegment,
                claimsPrincipal,
                out var transactionDetailsBuilder);

            try
            {
                await _pipelineExecutor.ExecuteAsync(context, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // This is caught before the general handler, so a cancelled request
                // (TaskCanceledException included) is recorded as Cancelled rather than Failed,
                // and no error body is written.
                transactionDetailsBuilder.TrySetResultType(ApiTransactionResult.Cancelled);
            }
            catch (Exception ex)
            {
                // The failure result is set before rendering, so it is already recorded even if
                // writing the error response fails in turn.
                transactionDetailsBuilder.TrySetResultType(ApiTransactionResult.NewFailed(ex.Message));
                await RenderErrorResponseAsync(context, ex, cancellationToken);
            }
            finally
            {
                // This runs after success, cancellation and failure alike, so every request that
                // got a context produces a transaction event.
                BuildAndEnqueueTransaction(context, transactionDetailsBuilder);
            }
        }

        private ApiServerContext BuildContext(
            IAdaptedHttpRequest adaptedHttpRequest,
            IAdaptedHttpResponse adaptedHttpResponse,
            IDisposableChain disposableChain,
            ApiServerModule apiServerModule,
            string urlSegment,
            ClaimsPrincipal? claimsPrincipal,
            out ApiServerTransactionDetailsBuilder transactionDetailsBuilder)
        {
            var space = _spacesService.TryGetSpace(apiServerModule.SpaceName).ValueOrThrowException("Space not found");

            // The initiator is tagged with the request's User-Agent header and authenticated as
            // Anonymous whatever claimsPrincipal holds; the principal travels separately inside
            // the context.
            var initiatorType = InitiatorType.NewAPICall(new APICallInitiatorDetail(adaptedHttpRequest.Headers.UserAgent.ToString()));
            var initiatorContext = _initiatorContextFactory.SystemWithSpecialAuthentication(
                initiatorType,
                InitiatorAuthentication.Anonymous,
                new ClientDetails(
                    FSharpOption<Version>.None,
                    FSharpOption<Version>.None,
                    adaptedHttpRequest.RemoteIpAddress,
                    adaptedHttpRequest.IsLocalRequest,
                    ClientSupportedFeatures.None()));

            // The start time is taken here in UTC. The builder goes back through the out parameter
            // so that ExecuteRequestAsync can set results on it in its catch and finally blocks.
            transactionDetailsBuilder = new ApiServerTransactionDetailsBuilder(
                apiServerModule.SpaceName,
                urlSegment,
                DateTime.UtcNow);

            // The request is attached up front, so the transaction has it however the pipeline
            // ends.
            transactionDetailsBuilder.SetAdaptedRequest(adaptedHttpRequest);

            return new ApiServerContext(
                initiatorContext,
                adaptedHttpRequest,
                adaptedHttpResponse,
                space,
                transactionDetailsBuilder,
                disposableChain,
                _serviceProvider,
                apiServerModule.Environment.Settings,
                apiServerModule.Endpoints,
                apiServerModule.ODataEndpoints,
                urlSegment,
                claimsPrincipal);
        }

        private async Task RenderErrorResponseAsync(ApiServerContext context, Exception exception, CancellationToken cancellationToken)
        {
            try
            {
                // The status is set to 500 before rendering and stays 500 even when the renderer
                // returns no value, in which case the response has no body.
                context.AdaptedHttpResponse.StatusCode = 500;
                var errorResponse = _errorResponseRenderer.Render(
                    new ApiServerExecutionErrorResponseData("EXCEPTION", exception.Message),
                    context.EnvironmentSettings.ErrorHandlingOptions);

                if (OptionExt.IsSome(errorResponse))
                {
                    context.AdaptedHttpResponse.SetHeader("Content-Type", errorResponse.Value.ContentType);
                    // ContentLength is the UTF-8 byte count, not the character count: a body "é"
                    // is one character but two bytes, so ContentLength is 2.
                    var body = System.Text.Encoding.UTF8.GetBytes(errorResponse.Value.Body);
                    context.AdaptedHttpResponse.ContentLength = body.Length;
                    await context.AdaptedHttpResponse.Body.WriteAsync(body, 0, body.Length, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                // Errors raised while writing the error response are only logged. The failure
                // already recorded stays in place and nothing reaches the caller.
                _eventBusPipe.LogException(ex, "API server unhandled error");
            }
        }

        private void BuildAndEnqueueTransaction(ApiServerContext context,
            ApiServerTransactionDetailsBuilder transactionDetailsBuilder)
        {
            try
            {
                // Any status outside 200–399 marks the transaction as failed. For example, 404
                // gives the message "HttpResponse status code set to 404", while 302 passes.
                if (context.AdaptedHttpResponse.StatusCode < 200 || context.AdaptedHttpResponse.StatusCode >= 400)
                {
                    transactionDetailsBuilder.TrySetResultType(ApiTransactionResult
                        .NewFailed($"HttpResponse status code set to {context.AdaptedHttpResponse.StatusCode}"));
                }

                // If no middleware stored an input set, a plain record of the raw request is
                // built, so every transaction carries input data.
                transactionDetailsBuilder.InputSet.MatchNone(() =>
                {
                    transactionDetailsBuilder.SetInputSet(_incomingHttpRequestDecomposer.BuildPlainRequestDataRecord(context.InitiatorContext, context.AdaptedHttpRequest));
                });

                var transactionDetails = transactionDetailsBuilder.Build(context.InitiatorContext);
                _eventBusPipe.EnqueueEvent(new CustomApiServerTransactionOccuredEvent(transactionDetails));
            }
            catch (Exception ex)
            {
                // Errors while building or enqueuing the transaction are logged instead of thrown,
                // so a recording failure inside the finally block never reaches the request's
                // caller.
                _eventBusPipe.LogException(ex, "API server unhandled error during transaction build");
            }
        }
    }
}
