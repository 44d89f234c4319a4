/*
 * Implements the mutable state provider by sending every read, write, list and delete over RPC
 * instead of storing anything locally. Each call builds a request DTO that carries the repository
 * token converted through RepositoryTokenDtoBuilder. It then asks the factory delegate for a
 * controller, awaits the matching remote method and maps the reply back through
 * MutableStateDtoBuilder. The only state held is the factory, token and agent instance id set at
 * construction, so instances need no initialization and cannot be merged.
 */
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.AgentContracts.RPCModels.MutableState;
using Morph.CSContracts.Logging;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Morph.Server.FSLogic.Models;
using Serilog.Context;
using System.Linq;

namespace Morph.Agent.MutableStates
{
    public class WcfMutableStateProvider : MutableStateProviderBase
    {
        private readonly MutableStateRpcControllerFactory _controllerFactory;
        private readonly RepositoryCachingDetails _repositoryToken;
        private readonly Guid _agentInstanceId;

        /// <summary>
        /// Invoked once per operation, so each RPC uses whatever controller the delegate returns at
        /// that moment rather than one cached at construction.
        /// </summary>
        public delegate IMutableStateRPCController MutableStateRpcControllerFactory();

        /// <summary>
        /// Public entry point. The constructor is protected, so outside code creates instances only
        /// through this factory or a subclass.
        /// </summary>
        public static WcfMutableStateProvider ForSpace(
            MutableStateRpcControllerFactory controllerFactory,
            RepositoryCachingDetails repositoryToken,
            Guid agentInstanceId) =>
            new(controllerFactory, repositoryToken, agentInstanceId);

        protected WcfMutableStateProvider(
            MutableStateRpcControllerFactory controllerFactory,
            RepositoryCachingDetails repositoryToken,
            Guid agentInstanceId)
        {
            _controllerFactory = controllerFactory;
            _repositoryToken = repositoryToken;
            _agentInstanceId = agentInstanceId;
        }

        /// <summary>
        /// Reports false and contacts nothing. No setup is needed because all data lives behind the
        /// remote controller.
        /// </summary>
        public override Task<bool> Initialize(CancellationToken token)
        {
            return Task.FromResult(false);
        }

        public override async Task<TMutableState> GetState<TMutableState>(
            Guid connectorId, string dynamicId, bool allowCache, CancellationToken token)
        {
            // The full CLR name of the requested type becomes the type id, so the typed and
            // untyped overloads address the same records. A stored state of another type makes the
            // cast below throw InvalidCastException.
            var result = await GetState(connectorId, typeof(TMutableState).FullName, dynamicId, allowCache, token)
                .ConfigureAwait(false);
            return (TMutableState)result;
        }

        public override async Task<List<Tuple<string, TMutableState>>> GetStates<TMutableState>(
            Guid connectorId, string[] dynamicIds, bool allowCache, CancellationToken token)
        {
            var state = new List<Tuple<string, TMutableState>>();
            // Fetches one id at a time and awaits each RPC before starting the next, so results
            // keep the order of dynamicIds. An empty array makes no calls and returns an empty
            // list, and a repeated id is fetched and listed again.
            foreach (var x in dynamicIds)
            {
                var result = await GetState<TMutableState>(
                    connectorId: connectorId,
                    dynamicId: x,
                    allowCache: allowCache,
                    token: token);
                state.Add(new Tuple<string, TMutableState>(x, result));
            }
            return state;
        }

        public override async Task<MutableState> GetState(
            Guid connectorId, string typeId, string dynamicId, bool allowCache, CancellationToken token)
        {
            try
            {
                // These log context properties are popped when the try block ends. They attach to
                // the Verbose messages inside the block but not to the Error logged in the catch.
                using var _ = LogContext.PushProperty("GetState Data", new
                {
                    ConnectorId = connectorId,
                    TypeId = typeId,
                    DynamicId = dynamicId,
                    AllowCache = allowCache
                });

                var stateKey = MutableStateCompositeKey.ForTypeId(
                    connectorId: connectorId,
                    typeId: typeId,
                    itemDynamicId: dynamicId);

                using var __ = LogContext.PushProperty("GetState Data key", stateKey);
                Loggers.Wcf.Verbose($"Trying to get state with typeid");

                var request = new GetMutableStateRequestDto
                {
                    RepositoryToken = RepositoryTokenDtoBuilder.ToDto(_repositoryToken),
                    Key = MutableStateDtoBuilder.ToDto(stateKey)
                };

                var stateResult = await _controllerFactory()
                    .GetMutableState(request)
                    .ConfigureAwait(false);

                var result = MutableStateDtoBuilder.FromDto(stateResult);
                // A null reply is returned as null and is only noted at Verbose level, not treated
                // as an error.
                Loggers.Wcf.Verbose(result == null ? $"State received as NULL" : $"State received");
                return result;
            }
            catch (Exception ex)
            {
                // Logs and then rethrows with throw, so the caller still sees the original
                // exception and stack trace.
                Loggers.Wcf.Error(ex, "GetState Failed");
                throw;
            }
        }

        public override async Task<long> DeleteStates(Guid connectorId, CancellationToken token)
        {
            var request = new DeleteMutableStatesRequestDto
            {
                RepositoryToken = RepositoryTokenDtoBuilder.ToDto(_repositoryToken),
                ConnectorId = connectorId
            };

            var result = await _controllerFactory()
                .DeleteMutableStates(request)
                .ConfigureAwait(false);

            // The count reported by the remote side for the states of this connector in the
            // repository.
            return result.DeletedCount;
        }

        public override async Task<long> DeleteState(MutableStateCompositeKey stateKey, bool softDelete, CancellationToken token)
        {
            var request = new DeleteMutableStateRequestDto
            {
                RepositoryToken = RepositoryTokenDtoBuilder.ToDto(_repositoryToken),
                SoftDelete = softDelete,
                Key = MutableStateDtoBuilder.ToDto(stateKey)
            };

            var result = await _controllerFactory()
                .DeleteMutableState(request)
                .ConfigureAwait(false);

            return result.DeletedCount;
        }

        protected override async Task<(List<Tuple<MutableStateCompositeKey, MutableState>>, bool hasMore)> GetStatesListPage(
            Guid connectorId, string typeId, string dynamicIdPrefix, int startOffset, int maxCount, CancellationToken token)
        {
            // The dynamic id prefix takes the place of a full dynamic id in the composite key that
            // is sent as Prefix.
            var prefixKey = MutableStateCompositeKey.ForTypeId(connectorId, typeId, dynamicIdPrefix);
            // Paging is offset based. With maxCount 100, a first call at offset 0 that reports
            // HasMore leads the caller to ask next at offset 100.
            var request = new ListRecordsRequestDto
            {
                RepositoryToken = RepositoryTokenDtoBuilder.ToDto(_repositoryToken),
                Prefix = MutableStateDtoBuilder.ToDto(prefixKey),
                Offset = startOffset,
                Limit = maxCount
            };
            var res = await _controllerFactory().ListRecords(request).ConfigureAwait(false);
            return (
                Items: res.Items.Select(MutableStateDtoBuilder.FromListItemDto).ToList(),
                HasMore: res.HasMore
            );
        }

        public override async Task<MutableState> SetState(
            MutableState state,
            Guid connectorId,
            string dynamicId,
            OverwriteBehavior overwriteBehavior,
            CancellationToken token,
            UpdateStrategy updateStrategy = UpdateStrategy.OnlyIfNewer)
        {
            // updateStrategy defaults to OnlyIfNewer and travels with overwriteBehavior inside the
            // set DTO. The state returned is the one the remote side sends back, not the state
            // passed in.
            var request = new SetMutableStateRequestDto
            {
                RepositoryToken = RepositoryTokenDtoBuilder.ToDto(_repositoryToken),
                State = MutableStateDtoBuilder.ToSetDto(
                    state,
                    connectorId,
                    dynamicId,
                    updateStrategy,
                    overwriteBehavior)
            };

            var result = await _controllerFactory()
                .SetMutableState(request)
                .ConfigureAwait(false);

            return MutableStateDtoBuilder.FromDto(result);
        }

        public override async Task<MutableStateSnapshot> GetStatesSnapshot(Guid connectorId, CancellationToken token)
        {
            var request = new GetMutableStateSnapshotRequestDto
            {
                RepositoryToken = RepositoryTokenDtoBuilder.ToDto(_repositoryToken),
                ConnectorId = connectorId
            };
            var result = await _controllerFactory().GetMutableStateSnapshot(request).ConfigureAwait(false);
            return MutableStateDtoBuilder.FromDto(result);
        }

        /// <summary>
        /// Merging is not supported, so Merge returns a completed task holding null instead of a
        /// provider.
        /// </summary>
        public override bool CanBeMerged => false;

        public override bool CanBeDetached => true;

        public override bool IsAvailable => true;

        public override Task<MutableStateProviderBase> Merge(MutableStateProviderBase targetProvider, CancellationToken token)
        {
            return Task.FromResult<MutableStateProviderBase>(null);
        }
    }
}
