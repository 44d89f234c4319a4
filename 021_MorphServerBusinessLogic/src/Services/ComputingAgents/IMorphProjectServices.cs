/*
 * Declares asynchronous project operations keyed by project path: reading details for a startup
 * module with filtered parameters, listing modules, and generating documentation. It also declares
 * saving a project, which returns a Guid.
 */
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.ProjectServices;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents
{
    public interface IMorphProjectServices
    {
        Task<MorphProjectDetails> GetProjectDetailsAsync(string projectPath, string startupModule, string[] filteredParameters);
        Task<MorphProjectModuleInfoCollection> GetModulesAsync(string projectPath);
        Task<MorphGenerateDocumentationResponse> GenerateDocumentationAsync(MorphGenerateDocumentationRequest request);
        Task<System.Guid> SaveVirtualProject(Morph.CSContracts.Project project);
    }
}
