using System;
using System.Threading;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// Deletes an orphan web task (one the gateway holds for a space, with no web task of the space pointing to it),
    /// addressed by the space name and the gateway's id of the task.
    /// </summary>
    [Serializable]
    public sealed class DeleteOrphanWebTaskEndpoint
    {
        // ReSharper disable InconsistentNaming
        internal string spaceName;

        internal string orphanWebTaskId;
        // ReSharper restore InconsistentNaming

        public DeleteOrphanWebTaskEndpoint(string spaceName, string orphanWebTaskId)
        {
            this.spaceName = spaceName;
            this.orphanWebTaskId = orphanWebTaskId;
        }

        public string SpaceName => spaceName;

        public string OrphanWebTaskId => orphanWebTaskId;
    }

    /// <summary>
    /// Deletes an orphan web task on the event bus; its result tells whether there was one to delete (what the web
    /// task commands' DeleteOrphanWebTaskEndpointAsync gives).
    /// </summary>
    [Serializable]
    public sealed class DeleteOrphanWebTaskEndpointRequest : AwaitableRequest<bool, DeleteOrphanWebTaskEndpoint>
    {
        public DeleteOrphanWebTaskEndpointRequest(InitiatorContext initiatorContext, DeleteOrphanWebTaskEndpoint request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }
}
