/*
 * Builds a web task collection for an active web space link by running a Ply workflow as a Task.
 */
namespace Morph.Server.FSLogic.WebHooks
{
    using System.Threading;
    using System.Threading.Tasks;
    using App.Connectors;
    using Morph.Server.FSLogic.Interfaces;
    using Morph.Server.FSLogic.Models.WebHookGateway;
    using Morph.Server.FSLogic.WebHooks.Interfaces;

    public class WebTasksCollectionFactory : IWebTasksCollectionFactory
    {
        internal IWebTaskSyncClient webTasksSyncClient;
        /// <summary>
        /// The workflow reads both collaborators through this instance, so set them before
        /// CreateWebTasksCollection is called.
        /// </summary>
        internal IConfigurationsDbContext configurationsDbContext;

        public Task<WebTasksCollection> CreateWebTasksCollection(WebSpaceActiveLink webSpaceActiveLink, CancellationToken cancellationToken)
        {
            return Ply.TplPrimitives.runAsTask<WebTasksCollection>(new CreateWebTasksCollectionWorkflow(this, webSpaceActiveLink, cancellationToken));
        }
    }
}
