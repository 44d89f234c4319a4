/*
 * Reads a project at a path: its details for a startup module under a parameter filter, or its
 * module list.
 */
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders;

public interface IMorphProjectAgentProvider
{
    Task<MorphProjectDetails> GetProjectDetailsAsync(string projectPath, string startupModule, Morph.Server.FSLogic.Interfaces.ParameterFilter parameterFilter);

    Task<MorphProjectModuleInfoCollection> GetModulesAsync(string projectPath);
}
