using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.FSLogic.Models
{
    // The memory usage figures the agents memory usage service computes and the dashboards show, as
    // F# records show themselves to C#: a constructor in field order and read-only properties.

    /// <summary>
    /// Physical memory of the machine, or of a worker against its limit: available and total bytes,
    /// and the used and free shares in percent.
    /// </summary>
    [Serializable]
    public sealed class ComputerRAMUsage : IEquatable<ComputerRAMUsage>
    {
        public ComputerRAMUsage(ulong availPhys, ulong totalPhys, double usedPhysMemPercent, double freePhysMemPercent)
        {
            this.AvailPhys = availPhys;
            this.TotalPhys = totalPhys;
            this.UsedPhysMemPercent = usedPhysMemPercent;
            this.FreePhysMemPercent = freePhysMemPercent;
        }

        public ulong AvailPhys { get; }
        public ulong TotalPhys { get; }
        public double UsedPhysMemPercent { get; }
        public double FreePhysMemPercent { get; }

        public bool Equals(ComputerRAMUsage other) =>
            other is not null && other.AvailPhys == this.AvailPhys && other.TotalPhys == this.TotalPhys
            && other.UsedPhysMemPercent.Equals(this.UsedPhysMemPercent) && other.FreePhysMemPercent.Equals(this.FreePhysMemPercent);

        public override bool Equals(object obj) => this.Equals(obj as ComputerRAMUsage);

        public override int GetHashCode() => HashCode.Combine(this.AvailPhys, this.TotalPhys, this.UsedPhysMemPercent, this.FreePhysMemPercent);
    }

    /// <summary>
    /// The memory a space's worker uses (the record's fields keep their F# names).
    /// </summary>
    [Serializable]
    public sealed class SpaceRamUsage
    {
        public SpaceRamUsage(string spaceName, string spaceNameNormalized, ComputerRAMUsage ram)
        {
            this.spaceName = spaceName;
            this.spaceNameNormalized = spaceNameNormalized;
            this.ram = ram;
        }

        public string spaceName { get; }
        public string spaceNameNormalized { get; }
        public ComputerRAMUsage ram { get; }
    }

    /// <summary>
    /// One snapshot: the bytes the server's own agent and the other workers use, the machine memory
    /// (None when it cannot be read) and the spaces' figures by normalized space name.
    /// </summary>
    [Serializable]
    public sealed class AggregatedMemoryUsageInfo
    {
        public AggregatedMemoryUsageInfo(ulong serverMemoryUsage, ulong agentsMemoryUsage, FSharpOption<ComputerRAMUsage> computerRAMUsage, Dictionary<string, SpaceRamUsage> spacesRam)
        {
            this.ServerMemoryUsage = serverMemoryUsage;
            this.AgentsMemoryUsage = agentsMemoryUsage;
            this.ComputerRAMUsage = computerRAMUsage;
            this.SpacesRam = spacesRam;
        }

        public ulong ServerMemoryUsage { get; }
        public ulong AgentsMemoryUsage { get; }
        public FSharpOption<ComputerRAMUsage> ComputerRAMUsage { get; }
        public Dictionary<string, SpaceRamUsage> SpacesRam { get; }
    }

    /// <summary>
    /// The memory an agent instance reports.
    /// </summary>
    [Serializable]
    public sealed class AgentMetrics
    {
        public AgentMetrics(Guid agentInstanceId, ulong agentMemoryInBytes)
        {
            this.AgentInstanceId = agentInstanceId;
            this.AgentMemoryInBytes = agentMemoryInBytes;
        }

        public Guid AgentInstanceId { get; }
        public ulong AgentMemoryInBytes { get; }
    }

    /// <summary>
    /// A run-as account linked to its active agent instance, with the account's worker memory limit
    /// (the workload watcher reads the fields runAsAccountRef, activeAgentInstanceId and memoryLimit).
    /// </summary>
    [Serializable]
    public sealed class ActiveLinkedAgent
    {
        internal readonly RunAsAccountRef runAsAccountRef;
        internal readonly Guid activeAgentInstanceId;
        internal readonly WorkerMemoryLimitConfiguration memoryLimit;

        public ActiveLinkedAgent(RunAsAccountRef runAsAccountRef, Guid activeAgentInstanceId, WorkerMemoryLimitConfiguration memoryLimit)
        {
            this.runAsAccountRef = runAsAccountRef;
            this.activeAgentInstanceId = activeAgentInstanceId;
            this.memoryLimit = memoryLimit;
        }

        public RunAsAccountRef RunAsAccountRef => this.runAsAccountRef;
        public Guid ActiveAgentInstanceId => this.activeAgentInstanceId;
        public WorkerMemoryLimitConfiguration MemoryLimit => this.memoryLimit;
    }
}
