/*
 * Lists the poller triggers of every task in a space that poll the named connector. Each usage
 * records the owning task id, the trigger id and the trigger's description. The work is
 * synchronous and the result is returned as an already completed task.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.FSContracts;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.BusinessLogic.Services.ConnectorUsages.Scanners;

public sealed class PollerTriggerUsageScanner
{
    private readonly ISpaceTasksService _spaceTasksService;

    public PollerTriggerUsageScanner(ISpaceTasksService spaceTasksService)
    {
        _spaceTasksService = spaceTasksService;
    }

    public Task<IReadOnlyList<PollerTriggerUsage>> ScanAsync(
        IServerSpace space,
        string connectorName,
        CancellationToken cancellationToken)
    {
        var tasks = _spaceTasksService.GetTasksOrEmptyArray(space);
        var result = new List<PollerTriggerUsage>();

        foreach (var task in tasks)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Triggers that are not pollers, or pollers without a connector name, are skipped. The
            // remaining names are compared with string !=, which is an exact, case-sensitive
            // match.
            foreach (var trigger in task.GetAllTriggers())
            {
                if (trigger is not PollerConfiguration poller)
                    continue;

                if (poller.ConnectorName.IsNone())
                    continue;

                if (poller.ConnectorName.Value.AsString() != connectorName)
                    continue;

                result.Add(new PollerTriggerUsage(task.ID, poller.Id.AsString(), poller.Description));
            }
        }

        return Task.FromResult<IReadOnlyList<PollerTriggerUsage>>(result);
    }
}
