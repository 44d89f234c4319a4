using Morph.Server.FSLogic.Services;
using Morph.Server.FSLogic.Models;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders;

/// <summary>
/// Builds the run session model of a project to run: reads the project and checks its signature.
/// </summary>
public interface IRunSessionModelBuilder
{
    RunSessionModel BuildModel(ProjectReference projectReference, StartupModule startupModule, bool allowUnsignedProjects, DiagnosticLogger diagnosticLogger);
}
