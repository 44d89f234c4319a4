/*
 * Gives memory usage figures: aggregated info, per-space usage as an F# option looked up by space
 * name, and an optional computer RAM figure. Refresh takes agent metrics and returns aggregated
 * info, while UpdateRunAsAccounts and RefreshSpaces return nothing.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;
using System.Linq.Expressions;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// RAM usage reporting service.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::Microsoft.FSharp.Core.Interface]
    public interface IAgentsMemoryUsageService
    {
        AggregatedMemoryUsageInfo GetAggregatedMemoryUsageInfo();

        FSharpOption<SpaceRamUsage> GetSpaceMemoryUsageInfo(string spaceName);

        AggregatedMemoryUsageInfo Refresh(AgentMetrics[] _);

        void UpdateRunAsAccounts(ActiveLinkedAgent[] activeLinkedAgents);

        void RefreshSpaces();

        FSharpOption<ComputerRAMUsage> TryGetComputerRamUsage();
    }
}
