/*
 * Turns a request routed to a configured custom API endpoint into a computation run and maps how
 * that run ends to an action result. HandleAsync checks for a server space, decomposes the HTTP
 * request, and answers with a bad request when required data is missing. Otherwise
 * ProcessIncomingRequest links the request body as run input, opens an output mailbox for a
 * streamed response body, and records the input set and bound parameters in the transaction
 * builder. It then starts the computation and waits for it. The data link and the mailbox are both
 * registered on the caller's disposable chain, so that chain, not this method, decides when they
 * are released.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;
using static Morph.Server.FSLogic.Models.CustomApiServer.DecomposedHttpRequest;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers;

public sealed class ApiServerRoutedEndpointHandler : IApiServerRoutedEndpointHandler
{
    /// <summary>
    /// HandleAsync uses the decomposer; the other three collaborators are used only in
    /// ProcessIncomingRequest.
    /// </summary>
    private readonly IIncomingHttpRequestDecomposer _incomingHttpRequestDecomposer;
    private readonly IComputationsManagementService _computationsManagementService;
    private readonly IRunSessionInputDataStorage _runSessionInputDataStorage;
    private readonly IRunSessionOutputStreamsStorage _runSessionOutputStreamsStorage;

    public ApiServerRoutedEndpointHandler(IIncomingHttpRequestDecomposer incomingHttpRequestDecomposer, IComputationsManagementService computationsManagementService, IRunSessionInputDataStorage runSessionInputDataStorage, IRunSessionOutputStreamsStorage runSessionOutputStreamsStorage)
    {
        _incomingHttpRequestDecomposer = incomingHttpRequestDecomposer;
        _computationsManagementService = computationsManagementService;
        _runSessionInputDataStorage = runSessionInputDataStorage;
        _runSessionOutputStreamsStorage = runSessionOutputStreamsStorage;
    }

    /// <summary>
    /// Expects decomposedRequestData to be the successful decomposition of this same request for
    /// this matched endpoint. The request body is handed to storage here without being read.
    /// </summary>
    private async Task<IApiServerActionResult> ProcessIncomingRequest
    (
        InitiatorContext initiatorContext,
        IAdaptedHttpRequest adaptedHttpRequest,
        ApiServerRoutedEndpoint matched,
        DecomposedHttpRequest.Successful decomposedRequestData,
        IServerSpace space, 
        ApiServerTransactionDetailsBuilder transactionDetailsBuilder,
        Morph.CSContracts.Disposable.IDisposableChain disposableChain,
        CancellationToken cancellationToken)
    {
        var encoding = adaptedHttpRequest.Encoding;

        #region Linking incoming data 

        // The body is stored along with the request encoding's charset name and the parameter name
        // it binds to. The link's Object is later passed in the start options as the computation's
        // input reference.
        var dataLink = _runSessionInputDataStorage.Link(new ComputationInputData(adaptedHttpRequest.Body, encoding.BodyName, decomposedRequestData.RequestBodyParameterName));
        disposableChain.RegisterForDispose(dataLink);
        
        var responseChannel = _runSessionOutputStreamsStorage.CreateMailbox();
        disposableChain.RegisterForDispose(responseChannel);

        var inputData = new Morph.FSContracts.RunSessionInputDataRecordsSet(decomposedRequestData.RunSessionInputRecords);
        transactionDetailsBuilder.SetInputSet(inputData);
        transactionDetailsBuilder.SetBoundParametersCollection(decomposedRequestData.Parameters);

        // This column points at the mailbox's output stream, so the workflow can write the
        // response body there. It is tagged UTF-8 whatever the request encoding was, and the
        // option is Some because the object was just created.
        var requestBodyColumn = OptionExt.SomeIfNotNull(new StreamedResponseColumn(responseChannel.OutputStreamId, "Response-Body", "Content-Type", Encoding.UTF8.BodyName));

        var computationStartOptions = new CustomApiEndpointStartOptions
        (
            matched.ApiHttpMethodHandler.EndpointDefinition,
            matched.ApiHttpMethodHandler.HttpMethodBinding.HttpMethod,
            matched.FullProjectPath,
            matched.ApiHttpMethodHandler.HttpMethodBinding.StartupModule, 
            decomposedRequestData.Parameters.AsJobParameters(), 
            dataLink.Object, 
            inputData,
            Morph.Server.FSLogic.Models.DiagnosticLog.Disabled,
            requestBodyColumn
        );
        // The computation is started before waiting begins; the cancellation registration below
        // covers only the waiting phase.
        var computation = await _computationsManagementService.StartCustomApiEndpointAsync
        (
            initiatorContext,
            space,
            computationStartOptions
        );

        #endregion
        
        #region Awaiting

        ComputationResult? result;
        // While waiting, cancelling the token asks the service to cancel or dismiss this
        // computation by id. If the token is already cancelled, Register runs the callback at
        // once. Disposing the registration after the await keeps a later cancellation from
        // reaching a finished computation.
        using (var reg = cancellationToken.Register(() =>
        {
            _computationsManagementService.CancelOrDismissComputationAsync(initiatorContext, space, computation.ComputationId);
        }))
        {
            result = await computation.AsAwaitable();
        }
        
        #endregion

        // On success, the payload and the response mailbox go into the action result, so the
        // streamed body can be read using the endpoint's response options. On failure, the
        // computation's recent warnings are added to its errors.
        switch (result)
        {
            case ComputationResult.Success success:
            {
                return new WorkflowSucceededActionResult(success.payload, responseChannel, matched.ApiHttpMethodHandler.ResponseProcessingOptions);
            }
            case ComputationResult.Failure failure:
            {
                var warnings = computation.GetRecentWarnings();
                return new WorkflowFailedActionResult(failure.errors, warnings);
            }
            // A cancelled result surfaces as OperationCanceledException, the same as token
            // cancellation. Any other unmatched result is unexpected and throws.
            default:
                if (result.IsCanceled) throw new OperationCanceledException();
                throw new Exception($"computation result has not supported value {result}");
        }
    }
    
    public async Task<IApiServerActionResult> HandleAsync(ApiServerContext apiServerContext, ApiServerRoutedEndpoint routedEndpoint, CancellationToken cancellationToken)
    {
        var serverSpace = apiServerContext.ServerSpace;
        // The space is checked before decomposition, so a missing one fails here rather than
        // partway through starting a computation.
        if (serverSpace is null)
        {
            throw new ArgumentNullException(nameof(apiServerContext.ServerSpace));
        }

        var decomposeResult = _incomingHttpRequestDecomposer.Decompose(apiServerContext.InitiatorContext, routedEndpoint, apiServerContext.AdaptedHttpRequest);

        switch (decomposeResult)
        {
            // Missing request data ends here with the decomposer's message; no computation is
            // started and nothing is registered on the disposable chain.
            case MissedData missedData:
            {
                return new BadRequestActionResult(missedData.Message);
            }
            case Successful successful:
            {
                var result = await ProcessIncomingRequest
                (
                    apiServerContext.InitiatorContext, 
                    apiServerContext.AdaptedHttpRequest,
                    routedEndpoint, successful,
                    serverSpace, 
                    apiServerContext.ApiServerTransactionDetailsBuilder,
                    apiServerContext.DisposableChain,
                    cancellationToken
                );

                return result;
            }
            // Any decomposition outcome other than these two cases is rejected with
            // NotSupportedException.
            default:
                throw new NotSupportedException();
        }
    }
}
