using System;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents.Models
{
    /// <summary>
    /// A computing agent stopped; the computations it ran or was starting fail with the exception.
    /// </summary>
    public class AgentStoppedEvent : AgentEvent
    {
        public AgentStoppedEvent(Guid agentInstanceId, Exception exception)
            : base(agentInstanceId)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
