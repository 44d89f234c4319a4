using System;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents.Models
{
    /// <summary>
    /// A computing agent stopped; the computations it ran or was starting fail with the exception.
    /// </summary>
    public class AgentStoppedEvent : ComputationMessageBase
    {
        public AgentStoppedEvent(Guid agentInstanceId, Exception exception)
        {
            AgentInstanceId = agentInstanceId;
            Exception = exception;
        }

        public Guid AgentInstanceId { get; }

        public Exception Exception { get; }
    }
}
