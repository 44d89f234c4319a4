/*
 * Handles the soft memory limit. Triggering logs a warning and sets a barrier for the run-as
 * account through IComputationsMemoryBarrier. Release logs an info message and drops it. The
 * barrier is keyed by account, so all spaces running under that account share it. Triggering acts
 * only for the account's current agent instance, while release always runs.
 */
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.BusinessLogic.ComputingAgents;

public class RejectNewComputationsAgentRuleHandler : AgentMemoryRuleHandlerBase<RejectNewComputationsRule>
{
    private readonly IRunAsAccountsManager _runAsAccountsManager;
    private readonly IEventBusPipe<RejectNewComputationsAgentRuleHandler> _eventBusPipe;
    private readonly ISpacesService _spacesService;
    private readonly IComputationsMemoryBarrier _computationsMemoryBarrier;

    public RejectNewComputationsAgentRuleHandler(IRunAsAccountsManager runAsAccountsManager,
        IEventBusPipe<RejectNewComputationsAgentRuleHandler> eventBusPipe,
        ISpacesService spacesService, IComputationsMemoryBarrier computationsMemoryBarrier)
    {
        _runAsAccountsManager = runAsAccountsManager;
        _eventBusPipe = eventBusPipe;
        _spacesService = spacesService;
        _computationsMemoryBarrier = computationsMemoryBarrier;
    }

    protected override Task HandleTriggeringInternal(RejectNewComputationsRule rule, AgentMemoryRuleContext memoryRuleHandlingContext)
    {
        // No registered agent means no warning and no barrier.
        if (!_runAsAccountsManager.TryGetComputingAgent(memoryRuleHandlingContext.RunAsAccountRef, out var agent))
        {
            return Task.CompletedTask;
        }

        // A reading from an instance other than the current one sets no barrier.
        if (agent.AgentInstanceId != memoryRuleHandlingContext.AgentInstanceId)
        {
            return Task.CompletedTask;
        }

        var spaces = GetAffectedSpaces(memoryRuleHandlingContext.RunAsAccountRef);
        // When the account has no spaces, the second line is an empty string. It is still passed
        // as a log entry.
        _eventBusPipe.LogMulti(LogLevel.Warning, [
            $"The soft memory limit of {rule.Threshold} exceeded by worker \"{agent.DisplayName}\".",
            spaces.Length > 0 ? $"New computations are forbidden in {spaces} until memory consumption falls below the limit." : string.Empty]);

        // The barrier carries the rule's readable form as its reason. It stays until a release for
        // the same account drops it.
        _computationsMemoryBarrier.SetBarrier(memoryRuleHandlingContext.RunAsAccountRef, rule.HumanReadable);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns an empty string when no space uses the account, and callers test Length for that
    /// case. Otherwise it returns a count-dependent word followed by the comma-joined names sorted
    /// by normalized name.
    /// </summary>
    protected string GetAffectedSpaces(RunAsAccountRef runAsAccountRef)
    {
        var spaces = _spacesService
            .Spaces
            .Where(x => x.SpaceSecurity.RunAsAccountRef == runAsAccountRef)
            .OrderBy(x => x.NameNormalized)
            .Select(x => x.Name)
            .ToArray();

        if (spaces.Length == 0)
        {
            return string.Empty;
        }

        return $"{PlrHelper.SimplePlural(spaces.Length, "space", "spaces")} {string.Join(", ", spaces)}";
    }

    protected override Task HandleReleaseInternal(RejectNewComputationsRule rule, AgentMemoryRuleContext memoryRuleHandlingContext)
    {
        // FallbackName covers an account whose agent is no longer registered. In that case the
        // release still logs and lifts the barrier.
        var name = memoryRuleHandlingContext.RunAsAccountRef.FallbackName;
        if (_runAsAccountsManager.TryGetComputingAgent(memoryRuleHandlingContext.RunAsAccountRef, out var agent))
        {
            name = agent.DisplayName;
        }

        var spaces = GetAffectedSpaces(memoryRuleHandlingContext.RunAsAccountRef);
        _eventBusPipe.LogMulti(LogLevel.NewRegular(LogDomainType.Info),[
            $"Memory consumption by worker \"{name}\" is back to normal",
            spaces.Length > 0 ? $"New computations are permitted again in {spaces}" : string.Empty
        ]);
        // Dropped without any instance check, so any release event for the account lifts the
        // barrier.
        _computationsMemoryBarrier.DropBarrier(memoryRuleHandlingContext.RunAsAccountRef);
        return Task.CompletedTask;
    }
}
