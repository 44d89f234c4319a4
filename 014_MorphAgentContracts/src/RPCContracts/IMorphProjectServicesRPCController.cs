/*
 * Declares a gRPC service, named g/project, that answers project queries: details, the module list
 * and documentation generation. Each call takes one request DTO and returns one response DTO, and
 * callers may omit the CallContext.
 */
using System.ServiceModel;
using Morph.AgentContracts.RPCModels.ProjectServices;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;

namespace Morph.AgentContracts.RPCContracts;

[Service("g/project")]
[ServiceContract]
public interface IMorphProjectServicesRPCController
{
    [OperationContract]
    Task<MorphProjectDetailsDto>GetProjectDetails(GetProjectDetailsRequestDto request, CallContext context = default);
    
    [OperationContract]
    Task<MorphProjectModuleInfoCollectionDto> GetProjectModules(GetProjectModulesRequestDto request, CallContext context = default);
    
    [OperationContract]
    Task<MorphGenerateDocumentationResponseDto> GenerateDocumentation(MorphGenerateDocumentationRequestDto request, CallContext context = default);
}
