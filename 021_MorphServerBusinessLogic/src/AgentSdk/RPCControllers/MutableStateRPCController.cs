/*
 * Serves agent RPC calls that list a space repository's shared connectors and that read, write,
 * delete, list and snapshot mutable state. Each call finds the server space named in the request's
 * repository token. State calls then resolve an effective provider for the connector under the
 * token's scope, with runtime usage, and fail if that resolution is Unavailable. A Capsule
 * resolution sends the call to the resolved provider. CapsuleNoProvider turns writes and deletes
 * into no-ops, while reads, lists and snapshots for it fall through, like every other kind, to the
 * space mutable state service.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Morph.AgentContracts.Grpc.Context;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.AgentContracts.RPCModels;
using Morph.AgentContracts.RPCModels.MutableState;
using Morph.AgentContracts.RPCModels.Repository;
using Morph.CSContracts.DataConnectors.Capsules;
using Morph.CSContracts.Logging;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Morph.Server.BusinessLogic.Capsules;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Interfaces;
using ProtoBuf.Grpc;
using Microsoft.FSharp.Core; 

namespace Morph.Server.BusinessLogic.AgentSdk.RPCControllers
{
    public class MutableStateRPCController : IMutableStateRPCController
    {
        /// <summary>
        /// Fallback store, used whenever the resolution is neither Capsule nor, for writes and
        /// deletes, CapsuleNoProvider.
        /// </summary>
        private readonly ISpaceMutableStateService _mutableStateService;
        private readonly ISpacesManager _spacesManager;
        private readonly FSLogic.Interfaces.ISpaceSharedConnectorsService _spaceSharedConnectorsService;
        private readonly FSLogic.Interfaces.IInitiatorContextFactory _initiatorContextFactory;
        private readonly ICredentialCapsuleProjectionService _capsuleProjectionService;
        /// <summary>
        /// Decides per connector and scope whether state calls go to a resolved provider or to the
        /// space service.
        /// </summary>
        private readonly IEffectiveMutableStateProviderResolver _mutableStateProviderResolver;

        /// <summary>
        /// Only the capsule projection service and the provider resolver are checked for null here;
        /// the other dependencies are stored as given and would fail only when first used.
        /// </summary>
        public MutableStateRPCController(ISpaceMutableStateService mutableStateService,  ISpacesManager spacesManager, FSLogic.Interfaces.IServerLogger serverLogger,  FSLogic.Interfaces.ISpaceSharedConnectorsService spaceSharedConnectorsService, FSLogic.Interfaces.IInitiatorContextFactory initiatorContextFactory,
            ICredentialCapsuleProjectionService capsuleProjectionService,
            IEffectiveMutableStateProviderResolver mutableStateProviderResolver)
        {
            _mutableStateService = mutableStateService;
            _spacesManager = spacesManager;
            _spaceSharedConnectorsService = spaceSharedConnectorsService;
            _initiatorContextFactory = initiatorContextFactory;
            _capsuleProjectionService = capsuleProjectionService ?? throw new ArgumentNullException(nameof(capsuleProjectionService));
            _mutableStateProviderResolver = mutableStateProviderResolver ?? throw new ArgumentNullException(nameof(mutableStateProviderResolver));
        }

        /// <summary>
        /// Turns the request's repository token into a resolution scope, the same conversion
        /// GetRepositoryConnectors uses, and always asks for Runtime usage. Every state method
        /// calls this with the connector id taken from its key or request.
        /// </summary>
        private EffectiveMutableStateProviderResolution ResolveProvider(
            IServerSpace space,
            Guid connectorId,
            RepositoryTokenDto token)
        {
            var scope = BusinessLogic.ComputingAgentsProviders.DtoBuilders.RepositoryTokenDtoBuilder.ToResolutionScope(token);
            return _mutableStateProviderResolver.Resolve(
                space,
                connectorId,
                scope,
                EffectiveMutableStateUsage.Runtime);
        }

        /// <summary>
        /// Each state method calls this right after resolving and before branching on the kind, so
        /// an Unavailable resolution never reaches those branches. The thrown exception carries the
        /// resolution's UnavailableStatus.
        /// </summary>
        private static void ThrowIfUnavailable(EffectiveMutableStateProviderResolution resolution)
        {
            if (resolution.Kind == EffectiveMutableStateProviderResolutionKind.Unavailable)
            {
                throw new CredentialCapsuleUnavailableException(resolution.UnavailableStatus);
            }
        }

        /// <summary>
        /// Builds the connector list an agent sees for a repository, applying capsule projection to
        /// each connector's XML. It also returns a repository token carrying the request's scope
        /// and the runtime credential statuses found during projection.
        /// </summary>
        public async Task<GetRepositoryConnectorsListResponseDto> GetRepositoryConnectors(GetRepositoryConnectorsListRequestDto request, CallContext context = default)
        {
            var agentInstanceId = AgentContextAccessor.GetRequiredAgentId();
            // A missing space fails with a plain Exception before any logging or projection takes
            // place.
            var space = _spacesManager.GetSpace(request.RepositoryToken.SpaceName)
                        ?? throw new Exception("Space not found");
            var scope = BusinessLogic.ComputingAgentsProviders.DtoBuilders.RepositoryTokenDtoBuilder.ToResolutionScope(request.RepositoryToken);

            Loggers.MutableState.Verbose("Worker {agentInstanceId} requested repository {SpaceName}:{RepositoryPath} scope={scope}", agentInstanceId, request.RepositoryToken.SpaceName, request.RepositoryToken.RepositoryPath, scope);

            var projection = _capsuleProjectionService.GetProjectedConnectors(space, scope);
            // Projected items without an Original are dropped from the connector list. For the
            // rest, the projected XML replaces the stored XML when it is present, while class,
            // name, version, user and timestamp come from the original connector.
            var connectorsDto = projection.Items
                .Where(p => p.Original != null)
                .Select(p => new SharedConnectorDto
                {
                    Id = p.Original!.Id,
                    LastUpdated = p.Original.LastUpdated,
                    UserName = p.Original.UserName,
                    ConnectorData = new SerializedConnectorDataDto
                    {
                        Class = p.Original.ConnectorData.Class,
                        Name = p.Original.ConnectorData.Name,
                        ProjectVersion = p.Original.ConnectorData.ProjectVersion,
                        XmlValue = p.ProjectedConnectorXml ?? p.Original.ConnectorData.XmlValue
                    }
                })
                .ToList();

            var repoDetailsResult = _spaceSharedConnectorsService.GetRepositoryCachingDetails(space);
            // When the space's repository caching details can't be read, the details are rebuilt
            // from the incoming token instead. Either way the request's scope is applied
            // afterwards, so the returned token always carries that scope.
            var repoDetails = repoDetailsResult.IsOk ? repoDetailsResult.ResultValue
                : BusinessLogic.ComputingAgentsProviders.DtoBuilders.RepositoryTokenDtoBuilder.ToModel(request.RepositoryToken);
            repoDetails = BusinessLogic.ComputingAgentsProviders.DtoBuilders.RepositoryTokenDtoBuilder.WithScope(
                repoDetails,
                scope);

            // Statuses are gathered from every projected item that has one, including items that
            // were dropped from the connector list above for lacking an Original.
            var runtimeStatusDtos = projection.Items
                .Where(p => p.RuntimeCredentialStatus != null)
                .Select(p => RuntimeConnectorCredentialStatusDtoBuilder.ToDto(p.RuntimeCredentialStatus!))
                .ToList();

            var response = new GetRepositoryConnectorsListResponseDto
            {
                Connectors = connectorsDto,
                RepositoryToken = BusinessLogic.ComputingAgentsProviders.DtoBuilders.RepositoryTokenDtoBuilder.ToDto(repoDetails),
                RuntimeCredentialStatuses = runtimeStatusDtos
            };
            // All the work above runs synchronously, so the finished response is simply wrapped in
            // a completed task.
            return await Task.FromResult(response);
        }
        
        /// <summary>
        /// Reads one state by its full key. Only a Capsule resolution reads through the provider;
        /// every other available kind, CapsuleNoProvider included, reads from the space service.
        /// </summary>
        public async Task<MutableStateDto> GetMutableState(GetMutableStateRequestDto request, CallContext context = default)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            var space = request.RepositoryToken;
            var key = request.Key;
            var agentInstanceId = AgentContextAccessor.GetRequiredAgentId();
            var serverSpace = _spacesManager.GetSpace(space.SpaceName);
            if (serverSpace == null) throw new Exception("Space not found");
            Loggers.MutableState.Verbose($"Worker {agentInstanceId} requested mutable state {key.ConnectorId}@{key.TypeId}/{key.DynamicId}");
            // The composite key built from the DTO supplies the connector id used for provider
            // resolution and the static type and dynamic ids used for the lookup.
            var compositeKey = MutableStateDtoBuilder.FromDto(key);

            var resolution = ResolveProvider(serverSpace, compositeKey.ConnectorId, space);
            ThrowIfUnavailable(resolution);

            // The provider is called with a literal false for its boolean argument and with the
            // caller's cancellation token.
            var mutableState = resolution.Kind == EffectiveMutableStateProviderResolutionKind.Capsule
                ? await resolution.Provider!.GetState(compositeKey.ConnectorId, compositeKey.StaticTypeId, compositeKey.DynamicId, false, context.CancellationToken).ConfigureAwait(false)
                : await _mutableStateService.GetState(serverSpace, compositeKey, context.CancellationToken).ConfigureAwait(false);
            var response = MutableStateDtoBuilder.ToDto(compositeKey, mutableState);
            Loggers.MutableState.Verbose("Worker {agentInstanceId} mutable state {ConnectorId}@{@TypeId}/{DynamicId} ready", agentInstanceId, key.ConnectorId, key.TypeId, key.DynamicId);
            return response;
        }
        
        /// <summary>
        /// Rebuilds a typed state from its XML and type id, validates the update strategy and
        /// overwrite behavior, then saves it through whichever store the resolution selects.
        /// </summary>
        public async Task<MutableStateDto> SetMutableState(SetMutableStateRequestDto request, CallContext context = default)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            var repositoryTokenDto = request.RepositoryToken;
            var mutableStateDto = request.State;
            var agentInstanceId = AgentContextAccessor.GetRequiredAgentId();
            var serverSpace = _spacesManager.GetSpace(repositoryTokenDto.SpaceName);
            if (serverSpace == null) throw new Exception("Space not found");
            Loggers.MutableState.Verbose("Worker {agentInstanceId} setting mutable state {ConnectorId}@{TypeId}/{DynamicId}", agentInstanceId, mutableStateDto.Key.ConnectorId, mutableStateDto.Key.TypeId, mutableStateDto.Key.DynamicId);

            var key = MutableStateDtoBuilder.FromDto(mutableStateDto.Key);
            // The XML is parsed before the two enum strings are checked, so malformed XML fails
            // with a parse error even when the strategy or behavior strings are also invalid.
            var element = XElement.Parse(mutableStateDto.XmlValue);
            var mutableState = MutableStateSerializer.CreateBoxedMutableState(mutableStateDto.Key.TypeId, element);
            // Enum.TryParse matches member names case-sensitively and also accepts numeric
            // strings, so a numeric string passes even if it matches no declared member.
            if (!Enum.TryParse<UpdateStrategy>(mutableStateDto.UpdateStrategy, out var strategyEnum))
                throw new Exception("Invalid update strategy " + mutableStateDto.UpdateStrategy);
            if (!Enum.TryParse<OverwriteBehavior>(mutableStateDto.OverwriteBehavior, out var overwriteBehavior))
                throw new Exception("Invalid overwrite behavior " + mutableStateDto.OverwriteBehavior);
            var resolution = ResolveProvider(serverSpace, key.ConnectorId, repositoryTokenDto);
            ThrowIfUnavailable(resolution);
            // CapsuleNoProvider returns the incoming state unchanged without saving it. Both real
            // saves use CancellationToken.None, so a cancelled call does not cut a write short.
            // The service path records the write as the system module, using the state's own
            // LastUpdated value.
            var savedState = resolution.Kind switch
            {
                EffectiveMutableStateProviderResolutionKind.Capsule =>
                    await resolution.Provider!.SetState(
                        mutableState, key.ConnectorId, key.DynamicId,
                        overwriteBehavior, System.Threading.CancellationToken.None, strategyEnum).ConfigureAwait(false),
                EffectiveMutableStateProviderResolutionKind.CapsuleNoProvider => mutableState,
                _ => await _mutableStateService.SetState(
                        serverSpace, _initiatorContextFactory.ForSystemModule<MutableStateRPCController>(),
                        mutableState,
                        key,
                        mutableState.LastUpdated,
                        strategyEnum, System.Threading.CancellationToken.None,
                        overwriteBehavior).ConfigureAwait(false)
            };
            return MutableStateDtoBuilder.ToDto(key, savedState);
        }

        /// <summary>
        /// Deletes one state by key and reports how many records were affected.
        /// </summary>
        public async Task<DeleteMutableStateResponseDto> DeleteMutableState(DeleteMutableStateRequestDto request, CallContext context = default)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            var repositoryTokenDto = request.RepositoryToken;
            // The request's SoftDelete flag is held in forceDelete. When it is true the log line
            // reads "soft deletes", and the same flag is passed unchanged to whichever store
            // performs the delete.
            var forceDelete = request.SoftDelete;
            var mutableStateKeyDto = request.Key;
            var agentInstanceId = AgentContextAccessor.GetRequiredAgentId();
            var serverSpace = _spacesManager.GetSpace(repositoryTokenDto.SpaceName);
            if (serverSpace == null) throw new Exception("Space not found");
            Loggers.MutableState.Verbose("Worker {agentInstanceId} {action} mutable state {ConnectorId}@{TypeId}/{DynamicId}", agentInstanceId, forceDelete ? "soft deletes" : "deletes", mutableStateKeyDto.ConnectorId, mutableStateKeyDto.TypeId, mutableStateKeyDto.DynamicId);
            var key = MutableStateDtoBuilder.FromDto(mutableStateKeyDto);
            var resolution = ResolveProvider(serverSpace, key.ConnectorId, repositoryTokenDto);
            ThrowIfUnavailable(resolution);
            // CapsuleNoProvider reports 0 deleted without touching any store.
            long affected = resolution.Kind switch
            {
                EffectiveMutableStateProviderResolutionKind.Capsule =>
                    await resolution.Provider!.DeleteState(key, forceDelete, context.CancellationToken).ConfigureAwait(false),
                EffectiveMutableStateProviderResolutionKind.CapsuleNoProvider => 0L,
                _ => await _mutableStateService.DeleteState(serverSpace, key, forceDelete, context.CancellationToken).ConfigureAwait(false)
            };
            var dto = new DeleteMutableStateResponseDto
            {
                DeletedCount = affected
            };

            return dto;
        }

        /// <summary>
        /// Removes every state belonging to one connector. The connector id is taken straight from
        /// the request rather than from a key DTO.
        /// </summary>
        public async Task<DeleteMutableStateResponseDto> DeleteMutableStates(DeleteMutableStatesRequestDto request, CallContext context = default)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            var repositoryTokenDto = request.RepositoryToken;
            var connectorId = request.ConnectorId;
            var agentInstanceId = AgentContextAccessor.GetRequiredAgentId();
            var serverSpace = _spacesManager.GetSpace(repositoryTokenDto.SpaceName);
            if (serverSpace == null) throw new Exception("Space not found");
            Loggers.MutableState.Verbose("Worker {agentInstanceId} deletes mutable states for {connectorId}", agentInstanceId, connectorId);
            var resolution = ResolveProvider(serverSpace, connectorId, repositoryTokenDto);
            ThrowIfUnavailable(resolution);
            // As with single deletes, CapsuleNoProvider reports 0, and the count otherwise comes
            // from the provider or the space service.
            long affected = resolution.Kind switch
            {
                EffectiveMutableStateProviderResolutionKind.Capsule =>
                    await resolution.Provider!.DeleteStates(connectorId, context.CancellationToken).ConfigureAwait(false),
                EffectiveMutableStateProviderResolutionKind.CapsuleNoProvider => 0L,
                _ => await _mutableStateService.DeleteAllStates(serverSpace, connectorId, context.CancellationToken).ConfigureAwait(false)
            };
            var dto = new DeleteMutableStateResponseDto
            {
                DeletedCount = affected
            };

            return dto;
        }

        /// <summary>
        /// Returns one page of state keys matching a prefix key, starting at offset. One record
        /// more than the limit is fetched so the result can show whether further records exist; the
        /// builder receives the original limit.
        /// </summary>
        public async Task<MutableStateKeyListDto> ListRecords(ListRecordsRequestDto request, CallContext context = default)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            var space = request.RepositoryToken;
            var prefix = request.Prefix;
            var offset = request.Offset;
            var limit = request.Limit;
            var agentInstanceId = AgentContextAccessor.GetRequiredAgentId();
            var serverSpace = _spacesManager.GetSpace(space.SpaceName);
            if (serverSpace == null) throw new Exception("Space not found");
            var key = MutableStateDtoBuilder.FromDto(prefix);

            // With offset 20 and limit 10, the log shows the range [20 ... 30] while 11 records
            // starting at 20 are requested.
            Loggers.MutableState.Verbose("Worker {agentInstanceId} lists mutable states [{offset} ... {offsetAndLimit}] for {ConnectorId}@{StaticTypeId}/{DynamicId}", agentInstanceId, offset, offset + limit, key.ConnectorId, key.StaticTypeId, key.DynamicId);
            var resolution = ResolveProvider(serverSpace, key.ConnectorId, space);
            ThrowIfUnavailable(resolution);
            // The two stores take paging arguments in a different order: the provider takes offset
            // then limit + 1, while the service takes limit + 1 then offset.
            var result = resolution.Kind == EffectiveMutableStateProviderResolutionKind.Capsule
                ? await resolution.Provider!.ListStates(key.ConnectorId, key.StaticTypeId, key.DynamicId, offset, limit + 1, context.CancellationToken).ConfigureAwait(false)
                : await _mutableStateService.ListStates(serverSpace, key.ConnectorId, key.StaticTypeId, key.DynamicId, limit + 1, offset, context.CancellationToken).ConfigureAwait(false);
            return MutableStateDtoBuilder.ToDto(result, limit);
        }
        
        /// <summary>
        /// Returns a snapshot of all states for one connector. As with single reads, only a Capsule
        /// resolution uses the provider, and every other available kind is served by the space
        /// service.
        /// </summary>
        public async Task<MutableStateSnapshotDto> GetMutableStateSnapshot(GetMutableStateSnapshotRequestDto request, CallContext context = default)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            var space = request.RepositoryToken;
            var connectorId = request.ConnectorId;
            var agentInstanceId = AgentContextAccessor.GetRequiredAgentId();
            var serverSpace = _spacesManager.GetSpace(space.SpaceName);
            if (serverSpace == null) throw new Exception("Space not found");
            Loggers.MutableState.Verbose("Worker {agentInstanceId} requests mutable state snapshot for {connectorId}", agentInstanceId, connectorId);
            var resolution = ResolveProvider(serverSpace, connectorId, space);
            ThrowIfUnavailable(resolution);
            var snapshot = resolution.Kind == EffectiveMutableStateProviderResolutionKind.Capsule
                ? await resolution.Provider!.GetStatesSnapshot(connectorId, context.CancellationToken).ConfigureAwait(false)
                : await _mutableStateService.GetSnapshot(serverSpace, connectorId, context.CancellationToken).ConfigureAwait(false);
            return MutableStateDtoBuilder.ToDto(snapshot);
        }
    }
}
