/*
 * Implements the agent RPC services on the server side by forwarding each call to a gRPC
 * controller taken from the shared proxy pool. Each domain request is converted to a DTO and sent
 * to the agent, and the reply is converted back. Calls go to the dataset operations, files or
 * trigger host controller. Only the chart call receives a streamed reply.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.AgentContracts.Grpc.Streaming;
using Morph.AgentContracts.RPCContracts;
using Morph.AgentContracts.RPCModels;
using Morph.AgentContracts.RPCModels.DatasetExchange;
using Morph.AgentContracts.RPCModels.DatasetOps;
using Morph.AgentContracts.RPCModels.Triggers;
using Morph.Server.BusinessLogic.Boards;
using Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy;
using Morph.Server.BusinessLogic.ComputingAgents.Models.DatasetOps;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.DatasetOperations;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Exceptions;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy
{
    internal class RemoteRpcServices : IAgentRpcServices
    {
        private readonly IAgentsRPCServicesProxyPool _servicesProxyPool;
        public RemoteRpcServices(IAgentsRPCServicesProxyPool servicesProxyPool)
        {
            this._servicesProxyPool = servicesProxyPool;
        }

        /// <summary>
        /// The distributed job id travels beside the converted request in the outer DTO, not inside
        /// it. The agent's DatasetOperationResultDto is then mapped back to a DatasetAppendResult.
        /// </summary>
        public async Task<DatasetAppendResult> AppendDatasetAsync(DatasetAppendRequest request, Guid distributedJobId)
        {
            DatasetAppendRequestDto datasetAppendRequestDto = DatasetOpsDtoBuilder.ToAppendDatasetDto(request);
            AppendDatasetRequestDto appendDatasetRequestDto = new AppendDatasetRequestDto() { Request = datasetAppendRequestDto, DistributedJobId = distributedJobId };
            DatasetOperationResultDto datasetOperationResultDto = await _servicesProxyPool.Get<IDatasetOperationsRpcController>().AppendDataset(appendDatasetRequestDto).ConfigureAwait(false);
            return DatasetOpsDtoBuilder.FromDatasetOperationResultDto(datasetOperationResultDto);
        }


        /// <summary>
        /// The agent answers this call with a stream of chunks. ChunkedStreamHelper splits that
        /// stream into a ChartDatasetMetadata and a stream of the dataset content. The cancellation
        /// token is used only for this unpacking and is not passed to CreateChartDataset.
        /// </summary>
        public async Task<BoardChartDatasetResult> CreateChartDatasetAsync(BoardChartDatasetRequest request, Guid distributedJobId, CancellationToken cancellationToken = default)
        {
            // Convert the domain request to RPC DTO
            var rpcRequestDto = DatasetOpsDtoBuilder.ToCreateChartDatasetRequestDto(request, distributedJobId);

            // Call the RPC service which returns a streaming response
            var responseStream = _servicesProxyPool.Get<IDatasetOperationsRpcController>().CreateChartDataset(rpcRequestDto);

            // Unpack the streaming response into metadata and a dataset stream
            var (metadataDto, resultStream) = await ChunkedStreamHelper.UnpackAsync<
                ChartDatasetChunk,
                ChartDatasetMetadata>(responseStream, cancellationToken);

            // The metadata fields and the unpacked stream are rebuilt into a response DTO so the
            // existing builder can turn it into the domain result. The stream is handed on here
            // and not read.
            var rpcResponseDto = new CreateChartDatasetResponseDto
            {
                FileName = metadataDto.FileName,
                ContentType = metadataDto.ContentType,
                ContentLength = metadataDto.ContentLength,
                LastModified = metadataDto.LastModified,
                DatasetStream = resultStream
            };

            // Convert the RPC DTO back to domain result
            return DatasetOpsDtoBuilder.FromCreateChartDatasetResultDto(rpcResponseDto);
        }
        
        /// <summary>
        /// Asks the agent to issue a ticket for a dataset file in the given space, passing the size
        /// estimate as a hint. The returned pair is the ticket string and the agent's own estimated
        /// size, which is nullable.
        /// </summary>
        public async Task<(string, long?)> CreateInputDatasetTicketFromLocalFileAsync(
                        string spaceName, string datasetFilePath, long? estimatedSize,
                        CancellationToken cancellationToken = default)
        {
            var request = new CreateInputDatasetTicketFromLocalFileRequestDto
            {
                SpaceName = spaceName,
                DatasetFilePath = datasetFilePath,
                EstimatedSizeHint = estimatedSize
            };

            // The cancellation token is wrapped in a gRPC call context so that it applies to the
            // call itself.
            var response = await _servicesProxyPool.Get<IFilesRPCController>()
                .CreateInputDatasetTicketFromLocalFile(request, cancellationToken.AsCallContext()).ConfigureAwait(false);

            return (response.Ticket, response.EstimatedSize);
        }
        
        /// <summary>
        /// The command is converted with TriggerHostCommandDataDtoBuilder and awaited. Nothing from
        /// the agent's reply is returned to the caller.
        /// </summary>
        public async ValueTask SendTriggerHostCommand(TriggerHostCommandData request)
        {
            var triggerCommandProto = TriggerHostCommandDataDtoBuilder.ToDto(request);
            await _servicesProxyPool.Get<ITriggersHostRPCController>().SendCommand(triggerCommandProto).ConfigureAwait(false);
        }
    }
}
