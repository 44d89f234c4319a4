/*
 * Reports every task in a space whose project uses the connector, as decided by the supplied
 * project scanner. Each task's project is checked in turn, one await at a time.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ConnectorUsages.Scanners;

public sealed class TaskUsageScanner
{
    private readonly ISpaceTasksService _spaceTasksService;

    public TaskUsageScanner(ISpaceTasksService spaceTasksService)
    {
        _spaceTasksService = spaceTasksService;
    }

    public async Task<IReadOnlyList<TaskUsage>> ScanAsync(
        IServerSpace space,
        ProjectConnectorScanner projectScanner,
        CancellationToken cancellationToken)
    {
        var tasks = _spaceTasksService.GetTasksOrEmptyArray(space);
        var result = new List<TaskUsage>();

        foreach (var job in tasks)
        {
            // Cancellation is checked once per task, before that task's project is scanned.
            cancellationToken.ThrowIfCancellationRequested();
            if (await projectScanner.ScanAsync(space, job.ProjectPath, cancellationToken))
                result.Add(new TaskUsage(job.ID, job.ProjectName));
        }

        return result;
    }
}
