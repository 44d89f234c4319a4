using System;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// One polling run the trigger host starts for a registered poller (an F# record): the run's
    /// execution id and the token of the connector repository the poller reads with.
    /// </summary>
    [Serializable]
    public sealed class PollerRunExecuteContext
    {
        public PollerRunExecuteContext(TriggerExecutionId executionId, RepositoryCachingDetails repositoryToken)
        {
            this.ExecutionId = executionId;
            this.RepositoryToken = repositoryToken;
        }

        public TriggerExecutionId ExecutionId { get; }

        public RepositoryCachingDetails RepositoryToken { get; }
    }

    /// <summary>
    /// The registration of a listener by the trigger host (an F# record): the execution id its
    /// notifications belong to and the token of the connector repository it reads with.
    /// </summary>
    [Serializable]
    public sealed class ListenerRunExecuteContext
    {
        public ListenerRunExecuteContext(TriggerExecutionId executionId, RepositoryCachingDetails repositoryToken)
        {
            this.ExecutionId = executionId;
            this.RepositoryToken = repositoryToken;
        }

        public TriggerExecutionId ExecutionId { get; }

        public RepositoryCachingDetails RepositoryToken { get; }
    }
}
