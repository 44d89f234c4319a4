/*
 * Declares a code-first gRPC service whose five calls each accept a client stream of typed chunks
 * for a file, license, datatypes map, project or benchmark. Each call then returns a single
 * response DTO for the whole stream.
 */
using Morph.AgentContracts.RPCModels;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;
using System.ServiceModel;

namespace Morph.AgentContracts.RPCContracts;

[Service("g/agent-stream")]
[ServiceContract]
public interface IAgentIncomingStreamingRPCController
{

    [OperationContract]
    Task<FileUploadDataTransferResponseDto> UploadFileStream(
        IAsyncEnumerable<FileUploadChunk> stream,
        CallContext context = default);

    [OperationContract]
    Task<InstallLicenseDataTransferResponseDto> UploadLicenseStream(
        IAsyncEnumerable<LicenseUploadChunk> stream,
        CallContext context = default);
    
    [OperationContract]
    Task<UploadDatatypesMapTransferResponseDto> UploadDatatypesMapStream(
        IAsyncEnumerable<DatatypesMapChunk> stream,
        CallContext context = default);
    
    [OperationContract]
    Task<UploadProjectDataTransferResponseDto> UploadProjectStream(
        IAsyncEnumerable<ProjectUploadChunk> stream,
        CallContext context = default);
    
    /// <summary>
    /// Benchmark uploads return the same result type as the pull benchmark in
    /// IAgentBenchmarkRPCController.
    /// </summary>
    [OperationContract]
    Task<StreamTransferBenchmarkResultDto> UploadBenchmarkStream(
        IAsyncEnumerable<BenchmarkUploadChunk> stream,
        CallContext context = default);
}
