/*
 * Carries what a successful workflow run produced to the executor registered for
 * WorkflowSucceededActionResult. That is the success payload, a reader for the output data storage
 * mailbox, and the options that control how the response is built.
 */
namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults
{
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Extensions.DependencyInjection;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionExecutors;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
    using Morph.Server.FSLogic.Models;
    using Morph.Server.FSLogic.Models.CustomApiServer;

    public class WorkflowSucceededActionResult:IApiServerActionResult
    {
        public ComputationResultSuccessPayload Payload { get; }

        /// <summary>
        /// The reader is stored as passed in. This class neither opens nor disposes it, so whoever
        /// reads the stream decides its lifetime.
        /// </summary>
        public IOutputDataStorageMailboxStreamReader OutputDataStorageMailboxReader { get; }
        
        /// <summary>
        /// These options travel with the result, so the executor can shape the response without
        /// looking back at the request.
        /// </summary>
        public ResponseProcessingOptions ResponseProcessingOptions { get; }

        public WorkflowSucceededActionResult(
            ComputationResultSuccessPayload payload, 
            IOutputDataStorageMailboxStreamReader outputDataStorageMailboxReader,
            ResponseProcessingOptions responseProcessingOptions)
        {
            // None of the three values is null-checked here, unlike the failure result. A null is
            // passed on to the executor unchanged.
            Payload = payload;
            OutputDataStorageMailboxReader = outputDataStorageMailboxReader;
            ResponseProcessingOptions = responseProcessingOptions;
        }

        public Task ExecuteResultAsync(ApiServerContext context, CancellationToken cancellationToken)
        {
            return context.Services.GetRequiredService<IApiServerActionResultExecutor<WorkflowSucceededActionResult>>().ExecuteAsync(context, this, cancellationToken);
        }
    }
}
