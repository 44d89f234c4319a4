/*
 * Keeps the latest memory snapshot: the default agent's usage as server memory, the sum of all
 * other agents, whole-machine RAM, and per-space estimates. UpdateRunAsAccounts maps each run-as
 * account to its active agent instance and that agent's lowest enabled rule threshold.
 * RefreshSpaces caches the space list. Refresh then combines both caches with fresh agent metrics
 * and stores the result, which the getters read. Per-space figures are only as current as the last
 * calls to the two cache methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.BusinessLogic.ComputingAgents;

public class AgentsMemoryUsageService : IAgentsMemoryUsageService
{
    private readonly IRunAsAccountsManager _accountsManager;
    private readonly IMemoryInfoRetriever _memoryInfoRetriever;
    private readonly ISpacesService _spacesService;
    /// <summary>
    /// The constructor seeds this with zero usage, the current machine RAM (possibly None) and no
    /// spaces. Each Refresh replaces it.
    /// </summary>
    private AggregatedMemoryUsageInfo _aggregatedMemoryUsageInfo;
    private ReadOnlyCollection<IServerSpace> _spaces = new ReadOnlyCollection<IServerSpace>([]);

    /// <summary>
    /// Replaced as a whole by UpdateRunAsAccounts. A space whose account is missing here gets no
    /// per-space figure.
    /// </summary>
    private Dictionary<RunAsAccountRef, EstimatedLimit> _runAsAccountToEstimatedLimit = [];

    public AgentsMemoryUsageService(IRunAsAccountsManager accountsManager, IMemoryInfoRetriever memoryInfoRetriever,
        ISpacesService spacesService)
    {
        _accountsManager = accountsManager;
        _memoryInfoRetriever = memoryInfoRetriever;
        _spacesService = spacesService;
        var ramUsage = TryGetComputerRamUsage();
        _aggregatedMemoryUsageInfo = new AggregatedMemoryUsageInfo(0, 0, ramUsage, []);
    }

    public AggregatedMemoryUsageInfo GetAggregatedMemoryUsageInfo()
    {
        return _aggregatedMemoryUsageInfo ?? throw new Exception("GetAgentsMemoryUsageInfo was not properly initialized");
    }

    public FSharpOption<SpaceRamUsage> GetSpaceMemoryUsageInfo(string spaceName)
    {
        // Callers may pass any spelling, because the lookup must use the normalized form that
        // CalculateSpacesMemoryUsage uses as its key.
        var normalizedName = Scheduler.SpaceBaseHelper.NormalizeName(spaceName);
        if (_aggregatedMemoryUsageInfo.SpacesRam.TryGetValue(normalizedName, out var value))
        {
            return OptionExt.SomeIfNotNull(value);
        }
        return Microsoft.FSharp.Core.FSharpOption<SpaceRamUsage>.None;
    }

    public void UpdateRunAsAccounts(ActiveLinkedAgent[] activeLinkedAgents)
    {
        // ToDictionary throws ArgumentException if two active agents share a RunAsAccountRef. In
        // that case the previous map stays in place.
        _runAsAccountToEstimatedLimit = activeLinkedAgents.ToDictionary(x => x.RunAsAccountRef,
            x => new EstimatedLimit(x.ActiveAgentInstanceId, CalculateMemoryLimit(x.MemoryLimit)));
    }

    /// <summary>
    /// Yields the smallest enabled threshold in bytes. For example, enabled rules at 4 GB and 2 GB
    /// give the 2 GB byte count. With no enabled rules the fallback is 0, which becomes null, as
    /// does a smallest threshold of 0. That is why Calculate never receives a zero limit.
    /// </summary>
    private ulong? CalculateMemoryLimit(WorkerMemoryLimitConfiguration configuration)
    {
        var minimalFreeRamAbsolute = configuration.Rules
            .Where(x => x.Enabled)
            .Select(x => x.Threshold.ToBytes())
            .OrderBy(x => x)
            .FirstOrDefault(x => true);

        return minimalFreeRamAbsolute == 0 ? null : minimalFreeRamAbsolute;
    }

    public void RefreshSpaces()
    {
        // Only a cached reference. Spaces added afterwards are not counted until this runs again.
        _spaces = _spacesService.Spaces;
    }

    public AggregatedMemoryUsageInfo Refresh(AgentMetrics[] agentMetrics)
    {
        if (agentMetrics == null)
        {
            throw new ArgumentNullException(nameof(agentMetrics));
        }

        // The snapshot is built in full first and then swapped in with one reference assignment.
        // Readers therefore see either the old state or the new one.
        var newState = CalculateAgentsMemoryUsageInfo(agentMetrics);
        _aggregatedMemoryUsageInfo = newState;
        return newState;
    }

    private AggregatedMemoryUsageInfo CalculateAgentsMemoryUsageInfo(AgentMetrics[] agentMetrics)
    {
        if (agentMetrics == null)
        {
            throw new ArgumentNullException(nameof(agentMetrics));
        }

        ulong agentsMemoryUsage = 0;
        ulong serverMemoryUsage = 0;

        // If several metrics carry the default agent's id, the last one wins, because it is
        // assigned rather than added. Every other agent is summed.
        var defaultAgent = _accountsManager.GetDefaultAgent();
        foreach (var metrics in agentMetrics)
        {
            if (metrics.AgentInstanceId == defaultAgent.AgentInstanceId)
            {
                serverMemoryUsage = metrics.AgentMemoryInBytes;
            }
            else
            {
                agentsMemoryUsage += metrics.AgentMemoryInBytes;
            }
        }

        var compRam = TryGetComputerRamUsage();
        return new AggregatedMemoryUsageInfo(serverMemoryUsage, agentsMemoryUsage, compRam,
            CalculateSpacesMemoryUsage(compRam, agentMetrics));
    }

    private Dictionary<string, SpaceRamUsage> CalculateSpacesMemoryUsage(FSharpOption<ComputerRAMUsage> compRam, AgentMetrics[] agentMetrics)
    {
        // Without machine RAM no space gets any figure, even those that have their own limit.
        if (compRam.IsNone())
        {
            return [];
        }
        // Throws if the batch holds two metrics with the same AgentInstanceId.
        var instanceIdToMetrics = agentMetrics.ToDictionary(x => x.AgentInstanceId, x => x);
        var spacesRam = new List<SpaceRamUsage>();
        foreach (var space in _spaces)
        {
            // A space is skipped when its account has no entry or its agent reported no metric in
            // this batch.
            if (_runAsAccountToEstimatedLimit.TryGetValue(space.SpaceSecurity.RunAsAccountRef, out var estimatedLimit))
            {
                if (instanceIdToMetrics.TryGetValue(estimatedLimit.ActiveAgentInstanceId, out var metrics))
                {
                    // With a limit, the space's usage is measured against that limit. Without one,
                    // the space reports machine-wide RAM.
                    var spaceRamUsage = estimatedLimit.LowestLimit is not null
                        ? new SpaceRamUsage(space.Name, space.NameNormalized, Calculate(metrics.AgentMemoryInBytes, estimatedLimit.LowestLimit.Value))
                        : new SpaceRamUsage(space.Name, space.NameNormalized, compRam.Value);

                    spacesRam.Add(spaceRamUsage);
                }
            }
        }

        // Duplicate normalized space names would throw here.
        return spacesRam.ToDictionary(x => x.spaceNameNormalized, x => x);
    }

    public FSharpOption<ComputerRAMUsage> TryGetComputerRamUsage()
    {
        if (_memoryInfoRetriever.TryGetMemoryInfo(out var memoryInfo))
        {
            var available = (double)memoryInfo.AvailPhys;
            var total = (double)memoryInfo.TotalPhys;
            // Percentages are rounded to two decimals. For example, 4 GB available of 16 GB total
            // gives 25 free and 75 used.
            var free = Math.Round(available / total * 100d, 2);
            var used = Math.Round(100d - free, 2);
            return OptionExt.SomeIfNotNull(new ComputerRAMUsage(memoryInfo.AvailPhys, memoryInfo.TotalPhys, used, free));
        }
        return Microsoft.FSharp.Core.FSharpOption<ComputerRAMUsage>.None;
    }

    /// <summary>
    /// Returns free bytes in the available slot. For example, 3 GB used with a 4 GB limit gives 1
    /// GB free, 25% free and 75% used. Usage above the limit is clamped to 0 free and 100 used, so
    /// the unsigned subtraction cannot wrap.
    /// </summary>
    private ComputerRAMUsage Calculate(ulong used, ulong memoryLimit)
    {
        if (used > memoryLimit)
        {
            return new ComputerRAMUsage(0, memoryLimit, 100, 0);
        }

        var free = memoryLimit - used;
        var freePercent = Math.Round((double)free / memoryLimit * 100, 2);
        var usedPercent = Math.Round(100d - freePercent, 2);
        return new ComputerRAMUsage(free, memoryLimit, usedPercent, freePercent);
    }
    /// <summary>
    /// Pairs the agent instance currently serving an account with its lowest limit. A null limit
    /// means no enabled, nonzero rule.
    /// </summary>
    private class EstimatedLimit
    {
        public Guid ActiveAgentInstanceId { get; }
        public ulong? LowestLimit { get; }

        public EstimatedLimit(Guid activeAgentInstanceId, ulong? lowestLimit)
        {
            ActiveAgentInstanceId = activeAgentInstanceId;
            LowestLimit = lowestLimit;
        }
    }
}
