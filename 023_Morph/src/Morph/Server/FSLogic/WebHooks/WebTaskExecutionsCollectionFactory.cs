/*
 * Builds a collection of web task executions from a web task collection by running a Ply workflow
 * as a Task.
 */
namespace Morph.Server.FSLogic.WebHooks
{
    using System.Threading;
    using System.Threading.Tasks;
    using App.Connectors;
    using Morph.Server.FSLogic.Interfaces;
    using Morph.Server.FSLogic.Models.WebHookGateway;
    using Morph.Server.FSLogic.WebHooks.Interfaces;

    public class WebTaskExecutionsCollectionFactory : IWebTaskExecutionsCollectionFactory
    {
        /// <summary>
        /// The workflow gets this instance, so this client must be set before CreateCollection is
        /// called.
        /// </summary>
        internal IWebTaskExecutionSyncClient webTaskExecutionsSyncClient;

        public Task<WebTaskExecutionsCollection> CreateCollection(WebTasksCollection webTasksCollection, CancellationToken cancellationToken)
        {
            return Ply.TplPrimitives.runAsTask<WebTaskExecutionsCollection>(new CreateWebTaskExecutionsCollectionWorkflow(this, webTasksCollection, cancellationToken));
        }
    }
}
