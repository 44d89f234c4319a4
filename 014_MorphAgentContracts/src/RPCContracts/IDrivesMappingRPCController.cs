/*
 * Declares a gRPC service for mapping and unmapping drives and for listing mapped ones. Map and
 * unmap share the MapDriveResultDto result type, so callers read both outcomes the same way.
 */
using Morph.AgentContracts.RPCModels.DrivesMapping;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;
using System.ServiceModel;

namespace Morph.AgentContracts.RPCContracts;

[Service("g/drives")]
[ServiceContract]
public interface IDrivesMappingRPCController
{
    [OperationContract]
    Task<MapDriveResultDto> MapDrive(MapDriveRequestDto dto, CallContext context = default);

    [OperationContract]
    Task<MapDriveResultDto> UnmapDrive(UnMapDriveRequestDto dto, CallContext context = default);

    [OperationContract]
    Task<QueryMappedDrivesResponseDto> QueryMappedDisks(QueryMappedDrivesRequestDto request,
        CallContext context = default);
}
