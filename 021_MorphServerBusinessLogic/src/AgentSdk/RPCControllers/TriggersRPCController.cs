/*
 * Receives trigger traffic from hosted executors over gRPC. One-way messages are mapped to a model
 * and handed to the coordinator router. The DataStore methods store, read and remove data for each
 * execution through ITriggerDataPersistenceCoordinator. Each data call parses the instance key and
 * execution id strings with their FromString methods and passes CancellationToken.None.
 */
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.AgentContracts.RPCModels.Triggers;
using Morph.Server.BusinessLogic.Services.Triggers;
using Morph.CSContracts.Logging;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Triggers;
using ProtoBuf.Grpc;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.AgentSdk.RPCControllers
{
    public class TriggersRPCController : ITriggersRPCController
    {
        private readonly ITriggerHostToCoordinatorRouter _triggerHostToCoordinatorRouter;
        private readonly ITriggerDataPersistenceCoordinator _triggerDataPersistenceCoordinator;

        public TriggersRPCController(
            ITriggerHostToCoordinatorRouter triggerHostToCoordinatorRouter,
            ITriggerDataPersistenceCoordinator triggerDataPersistenceCoordinator)
        {
            _triggerHostToCoordinatorRouter = triggerHostToCoordinatorRouter;
            _triggerDataPersistenceCoordinator = triggerDataPersistenceCoordinator;
        }
        public Task ReceiveMessage(HostedExecutorMessageEnvelopeDto envelopeDto, CallContext context = default)
        {
            // Errors from mapping or routing are logged and swallowed, and the returned task
            // always completes successfully, so the sending agent never sees the failure.
            try
            {
                var contract = TriggerHostedExecutorMessageEnvelopeDtoBuilder.ToModel(envelopeDto);
                _triggerHostToCoordinatorRouter.ReceiveAndRouteMessage(contract);
            }
            catch (Exception ex)
            {
                Loggers.Wcf.Error(ex, "Error receiving and mapping message via {dtoBuilder}", nameof(TriggerHostedExecutorMessageEnvelopeDtoBuilder));
            }
            
            return Task.CompletedTask;
        }
        public async Task<DataStoreRememberResponseDto> DataStoreRemember(DataStoreRememberRequestDto request, CallContext context = default)
        {
            if (request is null) throw new ArgumentNullException(nameof(request));
            // The coordinator returns an etag for the stored data, and a caller can later send it
            // back through DataStoreRecall's Etag field.
            var etag = await _triggerDataPersistenceCoordinator.RememberAsync(
                TriggerExecutorInstanceKey.FromString(request.TriggerInstanceKey),
                TriggerExecutionId.FromString(request.TriggerExecutionId),
                request.Data,
                CancellationToken.None);
            return new DataStoreRememberResponseDto
            {
                Etag = etag
            };
        }
        public async Task<DataStoreRecallResultDto> DataStoreRecall(DataStoreRecallRequestDto request, CallContext context = default)
        {
            if (request is null) throw new ArgumentNullException(nameof(request));
            // The caller's etag is passed to TryRecallAsync along with the keys, and the
            // coordinator decides how it affects the result.
            var result = await _triggerDataPersistenceCoordinator.TryRecallAsync(
                TriggerExecutorInstanceKey.FromString(request.TriggerInstanceKey),
                TriggerExecutionId.FromString(request.TriggerExecutionId),
                request.Etag,
                CancellationToken.None);
            // Data maps to a DTO carrying the raw bytes and their etag, and NoData maps to an
            // empty NoData DTO. Any other result kind throws NotImplementedException, so a new
            // result case needs its own arm here.
            return result switch
            {
                DataStoreRecallResult.Data data =>
                    new DataStoreRecallResultDto.Data
                    {
                        Etag = data.etag,
                        Value = data.raw
                    },
                var r when r.IsNoData =>
                    new DataStoreRecallResultDto.NoData(),
                var r =>
                    throw new NotImplementedException($"Unhandled result type: {r.GetType().Name}")
            };
        }
        public async Task DataStoreForget(DataStoreForgetRequestDto request, CallContext context = default)
        {
            if (request is null) throw new ArgumentNullException(nameof(request));
            // Nothing is returned; a failure in the coordinator surfaces only as an exception from
            // this call.
            await _triggerDataPersistenceCoordinator.ForgetAsync(
                TriggerExecutorInstanceKey.FromString(request.TriggerInstanceKey),
                TriggerExecutionId.FromString(request.TriggerExecutionId),
                CancellationToken.None);
        }
    }
}
