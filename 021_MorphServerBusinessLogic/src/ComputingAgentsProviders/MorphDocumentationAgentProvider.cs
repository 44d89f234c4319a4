using System.IO;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders;

/// <summary>
/// Writes the HTML documentation of a project beside the project file, with the shared data connectors
/// of the repository the request names, and tells where it was written and when.
/// </summary>
public class MorphDocumentationAgentProvider : IMorphDocumentationAgentProvider
{
    private readonly ICachedRepositoryService _cachedRepositoryService;

    public MorphDocumentationAgentProvider(ICachedRepositoryService cachedRepositoryService)
    {
        _cachedRepositoryService = cachedRepositoryService;
    }

    public async Task<MorphGenerateDocumentationResponse> GenerateDocumentation(MorphGenerateDocumentationRequest request)
    {
        var sharedConnectors = await _cachedRepositoryService.GetDataconnectorsAsync(request.RepositoryToken);
        var project = new Project();
        project.ReadFile(request.ProjectPath, true);

        var documentationFilePath = Morph.DocumentGenerator.Generate(project, sharedConnectors);
        return new MorphGenerateDocumentationResponse
        {
            DocumentationFilePath = documentationFilePath,
            DocLastUpdated = File.GetLastWriteTimeUtc(documentationFilePath)
        };
    }
}
