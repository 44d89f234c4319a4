using System;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The worker a memory rule triggered or was released for: its Run As account and the agent
    /// instance that was measured.
    /// </summary>
    [Serializable]
    public sealed class AgentMemoryRuleContext : IEquatable<AgentMemoryRuleContext>
    {
        public AgentMemoryRuleContext(RunAsAccountRef runAsAccountRef, Guid agentInstanceId)
        {
            RunAsAccountRef = runAsAccountRef;
            AgentInstanceId = agentInstanceId;
        }

        public RunAsAccountRef RunAsAccountRef { get; }

        public Guid AgentInstanceId { get; }

        public bool Equals(AgentMemoryRuleContext other)
            => other != null && Equals(RunAsAccountRef, other.RunAsAccountRef) && AgentInstanceId == other.AgentInstanceId;

        public override bool Equals(object obj) => obj is AgentMemoryRuleContext other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(RunAsAccountRef, AgentInstanceId);
    }
}
