/*
 * Declares project operations: reading details with an optional startup module and a parameter
 * filter, listing modules, generating documentation, and saving a virtual project, which yields a
 * Guid.
 */
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces;

public interface IMorphProjectServices
{
    Task<MorphProjectDetails> GetProjectDetailsAsync(string projectPath, FSharpOption<string> startupModule, ParameterFilter parameterFilter);

    Task<MorphProjectModuleInfoCollection> GetModulesAsync(string projectPath);

    Task<MorphGenerateDocumentationResponse> GenerateDocumentationAsync(MorphGenerateDocumentationRequest request);
    Task<System.Guid> SaveVirtualProject(Morph.CSContracts.Project project, [System.Runtime.InteropServices.Optional] System.Threading.CancellationToken cancellationToken);
}
