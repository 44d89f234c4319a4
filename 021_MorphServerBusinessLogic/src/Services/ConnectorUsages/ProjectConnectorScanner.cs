/*
 * Checks whether a project uses a shared connector with one exact name. ScanAsync resolves the
 * project path against the space's public folder and refuses any path that lands outside it. It
 * then loads the project and checks each module's connector dependencies until one matches. Each
 * answer is cached as a task under its absolute path, so callers asking about the same path await
 * a single load. Errors while resolving, reading or analysing are logged as warnings and treated
 * as no usage, but cancellation is rethrown.
 */
using System.Collections.Concurrent;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.ModelDependencies;
using Morph.CSContracts.Logging;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Engine;

namespace Morph.Server.BusinessLogic.Services.ConnectorUsages;

/// <summary>
/// Determines whether a project references a specific shared connector by
/// parsing it with Project.ReadFile + ModelDependencies.GetConnectorsForModule.
///
/// Results are cached per absolute path for the lifetime of the scanner
/// instance so repeated queries don't re-read the same project.
/// </summary>
public sealed class ProjectConnectorScanner
{
    private readonly IFilePathMapper _filePathMapper;
    private readonly string _connectorName;
    /// <summary>
    /// Tasks are stored instead of bools so that a caller arriving while a load is running awaits
    /// that same load.
    /// </summary>
    private readonly ConcurrentDictionary<string, Task<bool>> _cache;

    public ProjectConnectorScanner(IFilePathMapper filePathMapper, string connectorName)
    {
        _filePathMapper = filePathMapper;
        _connectorName = connectorName;
        // Keys ignore case, so "C:\P\a.morph" and "c:\p\A.morph" share one cache entry.
        _cache = new ConcurrentDictionary<string, Task<bool>>(StringComparer.OrdinalIgnoreCase);
    }

    public async Task<bool> ScanAsync(IServerSpace space, string projectPath, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        if (string.IsNullOrWhiteSpace(projectPath))
            return false;

        string absolutePath;
        try
        {
            absolutePath = GetAbsoluteAndCheckedProjectPath(space, projectPath);
        }
        catch (Exception e)
        {
            Loggers.Connectors.Warning(e, "Cannot resolve project path '{ProjectPath}' in space '{Space}' while scanning for connector usages", projectPath, space.Name);
            return false;
        }

        // LoadAndScan runs only when the path has no entry yet, and it receives the token of the
        // caller that created the entry.
        return await _cache.GetOrAdd(absolutePath, path => LoadAndScan(path, _connectorName, cancellationToken));
    }

    private string GetAbsoluteAndCheckedProjectPath(IServerSpace space, string projectPath)
    {
        // A rooted path is only normalised, and a relative path is mapped under the public folder.
        // Both kinds are then checked against that folder.
        string absolute = System.IO.Path.IsPathRooted(projectPath)
            ? System.IO.Path.GetFullPath(projectPath)
            : _filePathMapper.Map(space.SpaceSettings.PublicFolder, projectPath);

        if (!IsBaseOf(space.SpaceSettings.PublicFolder, absolute))
        {
            throw new Exception($"Project path '{absolute}' resolves outside space " +
                $"'{space.SpaceSettings.PublicFolder}' PublicFolder");
        }

        return absolute;
    }

    private static bool IsBaseOf(string basePath, string subPath)
    {
        var fullBase = System.IO.Path.GetFullPath(basePath);
        var fullSub = System.IO.Path.GetFullPath(subPath);
        // With base /data/pub, the path /data/pub/x/p.morph gives "x/p.morph" and is accepted. The
        // path /data/other gives "../other" and is rejected. A path on another drive gives a
        // rooted result and is also rejected.
        var relative = System.IO.Path.GetRelativePath(fullBase, fullSub);
        return !relative.StartsWith("..", StringComparison.Ordinal)
               && !System.IO.Path.IsPathRooted(relative);
    }

    private static async Task<bool> LoadAndScan(string absoluteProjectPath, string connectorName, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A missing file yields false, and that answer stays cached for the scanner's lifetime.
        if (!System.IO.File.Exists(absoluteProjectPath))
            return false;

        Project project;
        try
        {
            project = new Project();
            // ReadFile is synchronous, so it runs on the thread pool. The token only prevents the
            // work from starting.
            await Task.Run(() => project.ReadFile(absoluteProjectPath, false), cancellationToken);
        }
        catch (OperationCanceledException)
        {
            // Rethrown so that cancellation is neither logged nor reported as "not used".
            throw;
        }
        catch (Exception e)
        {
            Loggers.Connectors.Warning(e, "Failed to load project '{ProjectPath}' while scanning for connector usages", absoluteProjectPath);

            return false;
        }

        var config = new DataConnectorCollection();
        foreach (var module in project.Modules)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                var model = new Morph.Engine.Model(module);
                var deps = ModelDependencies.GetConnectorsForModule(config, model, module);
                // Stops at the first matching module. A dependency counts only if it is shared and
                // its name matches exactly, including case.
                if (deps.Any(dep => dep.IsShared && string.Equals(dep.Name, connectorName, StringComparison.Ordinal)))
                    return true;
            }
            catch (Exception e)
            {
                // A module that fails analysis is skipped, and the remaining modules are still
                // checked.
                Loggers.Connectors.Warning(e, "ModelDependencies.GetConnectorsForModule failed for module '{Module}' in project '{Project}'; skipping module", module.Name, absoluteProjectPath);
            }
        }

        // Also reached for a project with no modules.
        return false;
    }
}
