/*
 * Declares a gRPC service for dataset work. Appending returns one result, while creating a chart
 * dataset streams ChartDatasetChunk items back as an async sequence.
 */
using Morph.AgentContracts.RPCModels;
using Morph.AgentContracts.RPCModels.DatasetOps;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;
using System.ServiceModel;

namespace Morph.AgentContracts.RPCContracts;

[Service("g/dataset")]
[ServiceContract]
public interface IDatasetOperationsRpcController
{
    [OperationContract]
    Task<DatasetOperationResultDto> AppendDataset(AppendDatasetRequestDto request, CallContext context = default);
    
    [OperationContract]
    IAsyncEnumerable<ChartDatasetChunk> CreateChartDataset(CreateChartDatasetRequestDto request, CallContext context = default);
}
