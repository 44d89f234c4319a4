/*
 * Provides a template for loading endpoint configuration files from a server space's endpoints
 * directory. ReadConfigurationsAsync resolves the computing agent for the space and checks the
 * directory. It then creates the directory or reports it missing, lists files matching the
 * subclass's extension, and parses each one as XML through ParseConfiguration. A file that fails
 * to read is recorded as an error without stopping the others, while a failure anywhere else
 * becomes a single fatal result. Subclasses define the extension, the parsing, the directory
 * policy, and how successes, errors and fatal failures are shaped into TResult.
 */
using System.Xml.Linq;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgentsProviders.Model;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer;

public abstract class EndpointConfigurationsReaderBase<TConfiguration, TResult>
{
    private readonly IComputingAgentResolvingService _agentResolvingService;
    
    /// <summary>
    /// Appended to a leading "*" to form the search pattern, so a value such as ".xml" gives
    /// "*.xml".
    /// </summary>
    protected abstract string FileExtension { get; }

    protected abstract TConfiguration ParseConfiguration(XDocument xdoc, string endpointName);
    protected abstract bool ShouldCreateDirectoryIfNotExists { get; }

    /// <summary>
    /// Called only when no fatal error occurred. Both lists keep the order in which the files were
    /// enumerated, and either list may be empty.
    /// </summary>
    protected abstract TResult BuildResult(IReadOnlyList<(string path, TConfiguration configuration)> successes, IReadOnlyList<(string path, Exception ex)> errors);
    protected abstract TResult BuildFatalErrorResult(Exception fatalError, string locationPath, string spaceName);
    
    protected EndpointConfigurationsReaderBase(IComputingAgentResolvingService agentResolvingService)
    {
        _agentResolvingService = agentResolvingService;
    }

    /// <summary>
    /// Runs inside the try block of ReadConfigurationsAsync. The default exception is therefore
    /// caught there and turned into BuildFatalErrorResult rather than escaping to the caller.
    /// </summary>
    protected virtual TResult OnDirectoryNotFound()
    {
        throw new InvalidOperationException("Directory not found");
    }

    /// <summary>
    /// Returns each id seen more than once, reported a single time however often it repeats. For
    /// example, [a, b, a, a] gives {a}. It uses the default equality comparer of TId, so string ids
    /// are compared case-sensitively.
    /// </summary>
    protected static HashSet<TId> FindDuplicateIds<TId>(IEnumerable<TId> ids)
    {
        var seen = new HashSet<TId>();
        var dup = new HashSet<TId>();
        foreach (var id in ids)
            if (!seen.Add(id)) dup.Add(id);
        return dup;
    }

    public async Task<TResult> ReadConfigurationsAsync(IServerSpace space, EndpointsLocationPath endpointsLocationPath)
    {
        var successes = new List<(string file, TConfiguration cfg)>();
        var errors = new List<(string file, Exception ex)>();

        try
        {
            var (directoryExists, agent, locationPath) = await ResolveContextAsync(space, endpointsLocationPath);

            // If the directory has to be created, the file listing that follows runs on the new
            // directory.
            if (!directoryExists)
            {
                if(ShouldCreateDirectoryIfNotExists)
                    await agent.FileSystem.DirectoryCreateDirectoryAsync(locationPath);
                else
                    return OnDirectoryNotFound();
            }

            // Each file is parsed in its own try block, so a malformed file only adds an error
            // entry and the remaining files are still read.
            foreach (var configurationFile in await GetConfigurationFilesAsync(agent.FileSystem, locationPath))
            {
                try
                {
                    var configuration = await ReadConfigurationFileAsync(agent.FileSystem, configurationFile);
                    successes.Add((configurationFile, configuration));
                }
                catch (Exception ex)
                {
                    errors.Add((configurationFile, ex));
                }
            }
        }
        catch (Exception fatalError)
        {
            // Takes the path from the argument rather than from the resolved tuple, because the
            // failure may have happened before the tuple existed.
            return BuildFatalErrorResult(fatalError, endpointsLocationPath.AsString(), space.Name);
        }

        return BuildResult(successes, errors);
    }

    private async Task<TConfiguration> ReadConfigurationFileAsync(IAgentFileSystem agentFileSystem, string configurationFilePath)
    {
        if (agentFileSystem == null) throw new ArgumentNullException(nameof(agentFileSystem));
        if (configurationFilePath == null) throw new ArgumentNullException(nameof(configurationFilePath));

        var fileInfo = await agentFileSystem.GetFileInfoAsync(configurationFilePath);

        // XDocument.Load reads the whole stream before the stream is disposed at the end of the
        // method. Invalid XML throws here and is recorded by the caller as a per-file error.
        using var stream = fileInfo.OpenRead();
        var doc = XDocument.Load(stream);
        // The endpoint name is the file name with only its last extension removed. For example,
        // "orders.xml" becomes "orders", and "a.b.xml" becomes "a.b".
        var fileName = Path.GetFileNameWithoutExtension(fileInfo.Name);

        return ParseConfiguration(doc, fileName);
    }

    private async Task<(bool exists, IComputingAgent agent, string locationPath)> ResolveContextAsync(IServerSpace space, EndpointsLocationPath endpointsLocationPath) 
    {
        var agent = _agentResolvingService.ResolveAgent(space);
        var locationPath = endpointsLocationPath.AsString();
        var exists = await agent.FileSystem.DirectoryExistsAsync(locationPath);
        return (exists, agent, locationPath);
    }

    private Task<string[]> GetConfigurationFilesAsync(IAgentFileSystem fileSystem, string locationPath)
    {
        return fileSystem.DirectoryGetFilesAsync(locationPath,"*"+FileExtension, true);
    }
}
