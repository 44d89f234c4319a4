/*
 * Reports web automation tasks in a space whose project uses the connector, by passing each task's
 * project path to the project scanner. Spaces without the web automation feature, or without data
 * for it, yield an empty list.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.FSContracts;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ConnectorUsages.Scanners;

public sealed class WebTaskUsageScanner
{
    private readonly ISpaceWebAutomationServicesOrchestrator _orchestrator;

    public WebTaskUsageScanner(ISpaceWebAutomationServicesOrchestrator orchestrator)
    {
        _orchestrator = orchestrator;
    }

    public async Task<IReadOnlyList<WebTaskUsage>> ScanAsync(
        IServerSpace space,
        ProjectConnectorScanner projectScanner,
        CancellationToken cancellationToken)
    {
        var feature = _orchestrator.GetForSpace(space);
        if (feature.IsNone())
            return System.Array.Empty<WebTaskUsage>();

        // The feature can exist without loaded data, so both the feature and its data must be
        // present before web tasks can be read.
        var data = feature.Value.FeatureState.GetData();
        if (data.IsNone())
            return System.Array.Empty<WebTaskUsage>();

        var webTasks = await data.Value.WebTasks.GetAllAsync(cancellationToken);
        var result = new List<WebTaskUsage>();

        foreach (var wt in webTasks)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var projectPath = wt.WebTask.Project.ProjectPath;
            // Web tasks with no project path have nothing to scan and are left out of the result.
            if (projectPath.IsNone())
                continue;

            if (await projectScanner.ScanAsync(space, projectPath.Value, cancellationToken))
                result.Add(new WebTaskUsage(wt.WebTaskId.AsString(), wt.WebTask.Configuration.Name));
        }

        return result;
    }
}
