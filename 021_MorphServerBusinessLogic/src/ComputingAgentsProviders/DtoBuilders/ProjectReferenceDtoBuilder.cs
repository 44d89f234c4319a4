/*
 * Converts a project reference between the server model and the RPC DTO by matching its concrete
 * subtype, a local file path or a virtual project id. It then builds the same subtype on the other
 * side. Any other subtype throws NotSupportedException, so a new reference kind must be added to
 * both switches.
 */
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;

using Dto = Morph.AgentContracts.RPCModels.RunSessions.ProjectReferenceDto;
using Model = Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession.ProjectReference;

public static class ProjectReferenceDtoBuilder
{
    public static Dto ToDto(Model projectReference)
    {
        if (projectReference == null)
        {
            throw new ArgumentNullException(nameof(projectReference));
        }

        // Field values are copied unchanged; the project path is neither normalised nor checked.
        switch (projectReference)
        {
            case Model.LocalFile localFile:
                return new AgentContracts.RPCModels.RunSessions.LocalFile()
                {
                    ProjectPath = localFile.ProjectPath
                };
            case Model.VirtualProjectId virtualProjectId:
                return new AgentContracts.RPCModels.RunSessions.VirtualProjectId()
                {
                    Value = virtualProjectId.Value
                };
            default:
                throw new NotSupportedException();
        }
    }
    
    public static Model ToModel(Dto projectReferenceDto)
    {
        if (projectReferenceDto == null)
        {
            throw new ArgumentNullException(nameof(projectReferenceDto));
        }
        
        // The DTO's runtime type alone decides which model case is built.
        switch (projectReferenceDto)
        {
            case AgentContracts.RPCModels.RunSessions.LocalFile localFile:
                return new Model.LocalFile(localFile.ProjectPath);
            case AgentContracts.RPCModels.RunSessions.VirtualProjectId virtualProjectId:
                return new Model.VirtualProjectId(virtualProjectId.Value);
            default:
                throw new NotSupportedException();
        }
    }
}
