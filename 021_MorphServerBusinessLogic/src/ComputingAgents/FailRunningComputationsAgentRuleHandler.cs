/*
 * Handles the hard memory limit. When triggered for the agent currently serving a run-as account,
 * it forces every running session on that agent to fail. It then queues an email and logs a
 * warning naming the threshold and the account's spaces. Release does nothing.
 */
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Mail;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.BusinessLogic.ComputingAgents;

public class FailRunningComputationsAgentRuleHandler : AgentMemoryRuleHandlerBase<FailRunningComputationsRule>
{
    private readonly ISpacesService _spacesService;
    private readonly IRunAsAccountsManager _runAsAccountsManager;
    private readonly IEmailSender _emailSender;
    private readonly IEventBusPipe<FailRunningComputationsAgentRuleHandler> _eventBusPipe;


    public FailRunningComputationsAgentRuleHandler(ISpacesService spacesService, IRunAsAccountsManager runAsAccountsManager, IEmailSender emailSender, IEventBusPipe<FailRunningComputationsAgentRuleHandler> eventBusPipe)
    {
        _spacesService = spacesService;
        _runAsAccountsManager = runAsAccountsManager ?? throw new ArgumentNullException(nameof(runAsAccountsManager));
        _emailSender = emailSender ?? throw new ArgumentNullException(nameof(emailSender));
        _eventBusPipe = eventBusPipe;
    }


    protected override Task HandleTriggeringInternal(FailRunningComputationsRule rule, AgentMemoryRuleContext memoryRuleHandlingContext)
    {
        // Without a registered agent for the account there is nothing to fail.
        if (!_runAsAccountsManager.TryGetComputingAgent(memoryRuleHandlingContext.RunAsAccountRef, out var agent))
        {
            return Task.CompletedTask;
        }

        // The event's instance id must match the agent now registered for the account. Readings
        // about any other instance are ignored, so sessions on a different process are not failed.
        if (agent.AgentInstanceId != memoryRuleHandlingContext.AgentInstanceId)
        {
            return Task.CompletedTask;
        }

        // Lists the display names of spaces running under this account, sorted by normalized name
        // so the message order is stable.
        var spaces = _spacesService
            .Spaces
            .Where(x => x.SpaceSecurity.RunAsAccountRef == memoryRuleHandlingContext.RunAsAccountRef)
            .OrderBy(x => x.NameNormalized)
            .Select(x => x.Name)
            .ToArray();
        // Names are joined with ", ". With no spaces a fixed sentence is used instead, so the
        // email and log always have a second part.
        var spacesString = spaces.Length != 0
            ? $"{PlrHelper.SimplePlural(spaces.Length, "Space", "Spaces")} {string.Join(", ", spaces)}."
            : "Worker has no attached spaces";

        // Sessions are failed before anyone is notified, and the rule's readable form is passed as
        // the reason.
        agent.RunSessionsClient.ForceAllToFail(rule.HumanReadable);

        var mainMessage = $"All tasks that were running on worker {agent.DisplayName} have been forced to fail because the worker process has exceeded the memory limit of {rule.Threshold}.";


        // The HTML body is the main sentence and the space list separated by a line break.
        var email = new Email
        {
            Subject = $"All tasks that were running on worker {agent.DisplayName} have been forced to fail",
            Html = mainMessage + "<br/>" + spacesString,
        };
        _emailSender.EnqueueEmail(email);

        // The same two texts are logged as a warning, one entry per line.
        _eventBusPipe.LogMulti(LogLevel.Warning, [mainMessage, spacesString]);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Nothing to undo: sessions that were failed stay failed.
    /// </summary>
    protected override Task HandleReleaseInternal(FailRunningComputationsRule rule, AgentMemoryRuleContext memoryRuleHandlingContext)
    {
        return Task.CompletedTask;
    }
}
