/*
 * Serves HTTP endpoints that list, read, write, delete and snapshot the mutable state of one
 * connector in a space. Every action first checks ListConnectors on the space and then asks the
 * resolver which store backs the connector: a credential capsule provider, the shared space
 * service, a capsule with no provider, or an unavailable capsule. Reads resolve with Runtime
 * usage, while writes and deletes resolve with CapsuleOwnerWrite usage and choose a second
 * permission from the resolved kind. Four exception types become mutable-state error responses
 * through BuildErrorResponse, and any other exception leaves the action for the configured error
 * handler. Get and Set shift LastUpdated by an optional client time offset sent in a request
 * header.
 */
#nullable disable
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Morph.CSContracts.DataConnectors.Capsules;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.Util;
using Morph.DataDrivers.RepositoryProviders;
using Morph.Server.BusinessLogic.Capsules;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.Dto;
using Morph.Server.Dto.MutableStates;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.Exceptions;
using Microsoft.Extensions.Primitives;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// The connectorId segment must parse as a Guid for any action here to match.
    /// </summary>
    [Route("api/v1/space/{spaceid}/mutable/{connectorId:guid}")]
    [ApiErrorHandlingConfiguration(
        ErrorPreamble = "Mutable state error",
        ExceptionHandlerType = typeof(ApiExceptionHandlers.ExtendedApiErrorExceptionHandler))]
    [ProtectionTokenRequired]
    public class SpaceMutableStateApiController : FeatureBaseApiController
    {
        private readonly IAuthorizationService _authorizationService;
        private readonly ISpaceMutableStateService _mutableStateService;
        private readonly ICurrentContext _currentContext;
        /// <summary>
        /// Decides per request which store holds a connector's state, so each action branches on
        /// the resolution kind it returns.
        /// </summary>
        private readonly IEffectiveMutableStateProviderResolver _mutableStateProviderResolver;

        /// <summary>
        /// The header holds a TimeSpan in the invariant "c" format, such as "02:00:00" or
        /// "-05:30:00". GetStateAsync subtracts it from LastUpdated and SetStateAsync adds it.
        /// </summary>
        private const string ClientTimeOffsetHeaderName = "X-ClientTimeOffset";

        public SpaceMutableStateApiController(
            IAuthorizationService authorizationService,
            ISpaceMutableStateService mutableStateService,
            ICurrentContext currentContext,
            IEffectiveMutableStateProviderResolver mutableStateProviderResolver)
        {
            _authorizationService = authorizationService;
            _mutableStateService = mutableStateService;
            _currentContext = currentContext;
            // Only the resolver is null-checked here, and the other dependencies are stored as
            // given.
            _mutableStateProviderResolver = mutableStateProviderResolver ?? throw new ArgumentNullException(nameof(mutableStateProviderResolver));
        }

        /// <summary>
        /// The prefix segment is parsed as a composite key whose type id and dynamic id filter the
        /// listing, and offset and limit page through the results.
        /// </summary>
        [HttpGet("list/{prefix}")]
        [ApiErrorHandlingConfiguration(ErrorPreamble = "Get list failed.")]
        public async Task<IActionResult> GetListAsync(Guid connectorId, string prefix, CancellationToken token,
            [FromQuery] int offset = 0, [FromQuery] int limit = 100)
        {
            var space = _currentContext.Space;
            // A limit of zero or less is rejected before authorization runs, while offset is
            // passed on without checks.
            if (limit < 1)
            {
                return ErrorResponseBuilder.BadArguments(new FieldError(nameof(limit), "Limit should be greater than 0", FieldErrorType.InvalidValue));
            }

            var authorizationResult =
                await _authorizationService.AuthorizeAsync(
                    _currentContext.InitiatorContext,
                    new SpaceResource(space),
                    SpaceSharedConnectorsCrudOperations.ListConnectors, token);
            
            if (!authorizationResult.Succeeded)
            {
                return Challenge(_currentContext, "Getting a list of mutable stats for current space is forbidden.");
            }

            try
            {
                var key = MutableStateCompositeKey.FromString(connectorId, prefix);
                var resolution = ResolveForRead(connectorId);
                // Read paths treat an unavailable credential capsule as an error, and any other
                // kind that is not Capsule falls through to the server-managed service, CapsuleNoProvider
                // included.
                if (resolution.Kind == EffectiveMutableStateProviderResolutionKind.Unavailable)
                {
                    throw new CredentialCapsuleUnavailableException(resolution.UnavailableStatus);
                }

                // One item beyond limit is requested and ToDto is given limit itself, so limit 100
                // fetches up to 101 items. The provider takes offset before limit and the service
                // takes limit before offset, so the two calls are not interchangeable.
                var keyValues = resolution.Kind == EffectiveMutableStateProviderResolutionKind.Capsule
                    ? await resolution.Provider.ListStates(connectorId, key.StaticTypeId, key.DynamicId, offset, limit + 1, token)
                    : await _mutableStateService.ListStates(space, connectorId, key.StaticTypeId, key.DynamicId, limit + 1, offset, token);
                var dto = MutableStateDtoBuilder.ToDto(keyValues, limit);
                return Ok(dto);
            }
            catch (Exception ex) when (ShouldHandleCustomMutableStateError(ex))
            {
                return BuildErrorResponse("Get list failed", ex);
            }
        }

        [HttpGet("{mutableStateKey}")]
        [ApiErrorHandlingConfiguration(ErrorPreamble = "Get state failed.")]
        public async Task<IActionResult> GetStateAsync(Guid connectorId, string mutableStateKey, CancellationToken token)
        {
            var space = _currentContext.Space;
            // If the header is missing, or TryParseExact fails because of a bad format or several
            // joined values, the offset stays zero and no error is reported.
            var clientUtcOffset = TimeSpan.Zero;
            if (Request.Headers.TryGetValue(ClientTimeOffsetHeaderName, out StringValues timeOffsetValue))
            {
                TimeSpan.TryParseExact(timeOffsetValue, "c", CultureInfo.InvariantCulture, out clientUtcOffset);
            }

            // Reading one state needs only the ListConnectors permission, the same as listing.
            var authorizationResult =
                await _authorizationService.AuthorizeAsync(
                    _currentContext.InitiatorContext,
                    new SpaceResource(space),
                    SpaceSharedConnectorsCrudOperations.ListConnectors, token);
            if (!authorizationResult.Succeeded)
            {
                return Challenge(_currentContext, "Getting a list of mutable states for current space is forbidden.");
            }

            try
            {
                var key = MutableStateCompositeKey.FromString(connectorId, mutableStateKey);
                var resolution = ResolveForRead(connectorId);
                if (resolution.Kind == EffectiveMutableStateProviderResolutionKind.Unavailable)
                {
                    throw new CredentialCapsuleUnavailableException(resolution.UnavailableStatus);
                }

                var mutableState = resolution.Kind == EffectiveMutableStateProviderResolutionKind.Capsule
                    ? await resolution.Provider.GetState(key.ConnectorId, key.StaticTypeId, key.DynamicId, false, token)
                    : await _mutableStateService.GetState(space, key, token);
                // A missing state skips the shift, and ToDto receives null. For example, a value
                // stored at 12:00 is returned as 10:00 when the header is "02:00:00".
                if (!ReferenceEquals(null, mutableState))
                {
                    mutableState.LastUpdated -= clientUtcOffset;
                }
                var dto = MutableStateDtoBuilder.ToDto(key, mutableState);
                return Ok(dto);
            }
            catch (Exception ex) when (ShouldHandleCustomMutableStateError(ex))
            {
                return BuildErrorResponse("Get state failed", ex);
            }
        }

        [HttpPost("{mutableStateKey}")]
        [ApiErrorHandlingConfiguration(ErrorPreamble = "Set state failed.")]
        public async Task<IActionResult> SetStateAsync([FromBody] SetMutableStateDto requestDto,
            Guid connectorId, string mutableStateKey, CancellationToken token)
        {
            var space = _currentContext.Space;
            var clientUtcOffset = TimeSpan.Zero;
            if (Request.Headers.TryGetValue(ClientTimeOffsetHeaderName, out StringValues timeOffsetValue))
            {
                TimeSpan.TryParseExact(timeOffsetValue, "c", CultureInfo.InvariantCulture, out clientUtcOffset);
            }

            // This first gate applies to every resolution kind; a second, kind-specific check
            // follows once the store is known.
            var classicAuthorization = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext,
                new SpaceResource(space),
                SpaceSharedConnectorsCrudOperations.ListConnectors,
                token);
            if (!classicAuthorization.Succeeded)
            {
                return Challenge(_currentContext, "Access to connector mutable state is forbidden.");
            }

            // With a Capsule resolution the caller needs AuthorizePerUser. Every other kind,
            // Unavailable included, needs ConfigureBaseSettings or AuthorizePerSpace, so an
            // unavailable capsule passes this check and only fails inside the try block.
            var resolution = ResolveForOwnerWrite(connectorId);
            var isCapsuleWrite = resolution.Kind == EffectiveMutableStateProviderResolutionKind.Capsule;
            var authorized = isCapsuleWrite
                ? await AuthorizeAnyAsync(space, token,
                    SpaceSharedConnectorsCrudOperations.AuthorizePerUser)
                : await AuthorizeAnyAsync(space, token,
                    SpaceSharedConnectorsCrudOperations.ConfigureBaseSettings,
                    SpaceSharedConnectorsCrudOperations.AuthorizePerSpace);
            if (!authorized)
            {
                return Challenge(_currentContext, isCapsuleWrite
                    ? "You do not have permission to authorize this connector for your account."
                    : "Setting a mutable state for current space is forbidden.");
            }

            try
            {
                var key = MutableStateCompositeKey.FromString(connectorId, mutableStateKey);
                // This is the inverse of the Get shift: a body time of 10:00 with header
                // "02:00:00" is stored as 12:00.
                var lastUpdated = requestDto.LastUpdated + clientUtcOffset;
                // The type id comes from the body's key rather than from the route key. Malformed
                // XML throws an exception that the catch below does not handle.
                var value = MutableStateSerializer.CreateBoxedMutableState(requestDto.Key.TypeId, XElement.Parse(requestDto.XmlValue));
                value.LastUpdated = lastUpdated;

                // Both enum names are parsed case-sensitively, and the plain Exception thrown on
                // failure is not one of the handled types, so it reaches the outer error handler.
                if (!Enum.TryParse<UpdateStrategy>(requestDto.UpdateStrategy, out var updateStrategy))
                {
                    throw new Exception("Invalid update strategy " + requestDto.UpdateStrategy);
                }
                
                if (!Enum.TryParse<OverwriteBehavior>(requestDto.OverwriteBehavior, out var overwriteBehavior))
                {
                    throw new Exception("Invalid overwrite behavior " + requestDto.OverwriteBehavior);
                }

                switch (resolution.Kind)
                {
                    case EffectiveMutableStateProviderResolutionKind.Capsule:
                        // The provider is given the connector and dynamic id separately, while the
                        // static type id travels inside the value's type.
                        var capsuleResult = await resolution.Provider.SetState(
                            value, connectorId, key.DynamicId, overwriteBehavior, token, updateStrategy);
                        return Ok(MutableStateDtoBuilder.ToDto(key, capsuleResult));

                    case EffectiveMutableStateProviderResolutionKind.Shared:
                        // The shared service also receives the initiator context and the shifted
                        // LastUpdated as its own argument.
                        var result = await _mutableStateService.SetState(space, _currentContext.InitiatorContext, value, key,
                            lastUpdated, updateStrategy, token, overwriteBehavior);
                        return Ok(MutableStateDtoBuilder.ToDto(key, result));

                    // A capsule whose connector keeps no state (CapsuleNoProvider) writes nothing and echoes back the parsed value, so clients can see
                    // the result without storing it.
                    case EffectiveMutableStateProviderResolutionKind.CapsuleNoProvider:
                        return Ok(MutableStateDtoBuilder.ToDto(key, value));

                    // Thrown inside the try block but not caught there, because this exception
                    // type is not in the handled list.
                    case EffectiveMutableStateProviderResolutionKind.Unavailable:
                        throw new CredentialCapsuleUnavailableException(resolution.UnavailableStatus);
                    default:
                        throw new InvalidOperationException("Unknown mutable-state provider resolution.");
                }
            }
            catch (Exception ex) when (ShouldHandleCustomMutableStateError(ex))
            {
                return BuildErrorResponse("Set state failed", ex);
            }
        }

        /// <summary>
        /// Omitting the key, or passing an empty one, deletes every state of the connector.
        /// softDelete, which defaults to true, applies only to the single-key branches.
        /// </summary>
        [HttpDelete("{mutableStateKey?}")]
        [ApiErrorHandlingConfiguration(ErrorPreamble = "Delete state failed.")]
        public async Task<IActionResult> DeleteStateAsync(Guid connectorId, CancellationToken token,
            string mutableStateKey = null, [FromQuery] bool softDelete = true)
        {
            var space = _currentContext.Space;
            var classicAuthorization = await _authorizationService.AuthorizeAsync(
                    _currentContext.InitiatorContext,
                    new SpaceResource(space),
                    SpaceSharedConnectorsCrudOperations.ListConnectors,
                    token);
            if (!classicAuthorization.Succeeded)
            {
                return Challenge(_currentContext, "Access to connector mutable state is forbidden.");
            }

            var resolution = ResolveForOwnerWrite(connectorId);
            // Unlike SetStateAsync, this is a single requirement set: AuthorizePerUser for Capsule
            // and DeleteConnector for every other kind.
            var requirements = resolution.Kind == EffectiveMutableStateProviderResolutionKind.Capsule
                ? SpaceSharedConnectorsCrudOperations.AuthorizePerUser
                : SpaceSharedConnectorsCrudOperations.DeleteConnector;

            var authResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                new SpaceResource(space), requirements, token);
            if (!authResult.Succeeded)
            {
                return Challenge(_currentContext, resolution.Kind == EffectiveMutableStateProviderResolutionKind.Capsule
                    ? "You do not have permission to authorize this connector for your account."
                    : "Deleting a mutable state for current space is forbidden.");
            }

            try
            {
                long count;
                // Each guarded single-key case has to stay above the bare case of the same kind,
                // or the bare case would take every request of that kind.
                switch (resolution.Kind)
                {
                    case EffectiveMutableStateProviderResolutionKind.Capsule when !string.IsNullOrEmpty(mutableStateKey):
                        var state = MutableStateCompositeKey.FromString(connectorId, mutableStateKey);
                        count = await resolution.Provider.DeleteState(state, softDelete, token);
                        break;

                    case EffectiveMutableStateProviderResolutionKind.Capsule:
                        count = await resolution.Provider.DeleteStates(connectorId, token);
                        break;

                    case EffectiveMutableStateProviderResolutionKind.Shared when !string.IsNullOrEmpty(mutableStateKey):
                        var state2 = MutableStateCompositeKey.FromString(connectorId, mutableStateKey);
                        count = await _mutableStateService.DeleteState(space, state2, softDelete, token);
                        break;

                    case EffectiveMutableStateProviderResolutionKind.Shared:
                        count = await _mutableStateService.DeleteAllStates(space, connectorId, token);
                        break;

                    case EffectiveMutableStateProviderResolutionKind.CapsuleNoProvider:
                        // A capsule whose connector keeps no state stores nothing, so it reports zero deleted rows.
                        count = 0;
                        break;

                    case EffectiveMutableStateProviderResolutionKind.Unavailable:
                        throw new CredentialCapsuleUnavailableException(resolution.UnavailableStatus);
                    default:
                        throw new InvalidOperationException("Unknown mutable-state provider resolution.");
                }
                // The body is just the number of deleted entries reported by the store.
                return Ok(count);
            }
            catch (Exception ex) when (ShouldHandleCustomMutableStateError(ex))
            {
                return BuildErrorResponse("Delete state failed", ex);
            }
        }

        /// <summary>
        /// The literal "snapshot" segment takes routing precedence over the {mutableStateKey} GET,
        /// so a state keyed "snapshot" cannot be read through GetStateAsync.
        /// </summary>
        [HttpGet("snapshot")]
        [ApiErrorHandlingConfiguration(ErrorPreamble = "Get snapshot failed.")]
        public async Task<IActionResult> GetStateSnapshotAsync(Guid connectorId, CancellationToken token)
        {
            var space = _currentContext.Space;
            var authorizationResult =
                await _authorizationService.AuthorizeAsync(
                    _currentContext.InitiatorContext,
                    new SpaceResource(space),
                    SpaceSharedConnectorsCrudOperations.ListConnectors, token);
            
            if (!authorizationResult.Succeeded)
            {
                return Challenge(_currentContext, "Getting a snapshot of a mutable state for current space is forbidden.");
            }

            try
            {
                // Follows the same read rules as the other reads: Unavailable throws, Capsule goes
                // to the provider, and any other kind goes to the shared service.
                var resolution = ResolveForRead(connectorId);
                if (resolution.Kind == EffectiveMutableStateProviderResolutionKind.Unavailable)
                {
                    throw new CredentialCapsuleUnavailableException(resolution.UnavailableStatus);
                }

                var snapshot = resolution.Kind == EffectiveMutableStateProviderResolutionKind.Capsule
                    ? await resolution.Provider.GetStatesSnapshot(connectorId, token)
                    : await _mutableStateService.GetSnapshot(space, connectorId, token);
                var dto = MutableStateDtoBuilder.ToDto(snapshot);
                return Ok(dto);
            }
            catch (Exception ex) when (ShouldHandleCustomMutableStateError(ex))
            {
                return BuildErrorResponse("Getting a snapshot failed", ex);
            }
        }

        /// <summary>
        /// Builds the credential scope from the caller and resolves with Runtime usage;
        /// GetListAsync, GetStateAsync and GetStateSnapshotAsync use it.
        /// </summary>
        private EffectiveMutableStateProviderResolution ResolveForRead(Guid connectorId)
        {
            return _mutableStateProviderResolver.Resolve(
                _currentContext.Space,
                connectorId,
                CredentialResolutionScope.FromInitiatorContext(_currentContext.InitiatorContext),
                EffectiveMutableStateUsage.Runtime);
        }

        /// <summary>
        /// Resolves with CapsuleOwnerWrite usage for SetStateAsync and DeleteStateAsync, whose
        /// permission checks depend on the kind returned here.
        /// </summary>
        private EffectiveMutableStateProviderResolution ResolveForOwnerWrite(Guid connectorId)
        {
            return _mutableStateProviderResolver.Resolve(
                _currentContext.Space,
                connectorId,
                CredentialResolutionScope.FromInitiatorContext(_currentContext.InitiatorContext),
                EffectiveMutableStateUsage.CapsuleOwnerWrite);
        }

        /// <summary>
        /// Each params element is one requirement set, and each set is checked in order with its
        /// own call to the authorization service. The first success returns true, and an empty list
        /// returns false.
        /// </summary>
        private async Task<bool> AuthorizeAnyAsync(
            FSLogic.Models.IServerSpace space,
            CancellationToken token,
            params IAuthorizationRequirement[][] operations)
        {
            var spaceResource = new SpaceResource(space);
            foreach (var operation in operations)
            {
                var authResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                    spaceResource, operation, token);
                if (authResult.Succeeded)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This list must match the cases in BuildErrorResponse, because a type caught here but not
        /// mapped there is rethrown from the catch block.
        /// </summary>
        private static bool ShouldHandleCustomMutableStateError(Exception error)
        {
            return error is CryptographicException
                   || error is WrongWritePasswordException
                   || error is AttemptWriteReadOnlyException
                   || error is KeyAlreadyExistsException;
        }

        /// <summary>
        /// Joins the preamble and the exception message, giving for example "Get state failed.
        /// &lt;message&gt;". A CryptographicException is reported as a wrong read password, and any
        /// unmapped type is thrown again.
        /// </summary>
        internal IActionResult BuildErrorResponse(string preamble, Exception error)
        {
            var message = string.IsNullOrEmpty(preamble)
                ? error.Message
                : $"{preamble}. {error.Message}";

            return error switch
            {
                CryptographicException _ => ErrorResponseBuilder.MutableStateError(message,
                    MutableStateErrorCode.WrongReadPasswordError),
                WrongWritePasswordException _ => ErrorResponseBuilder.MutableStateError(message,
                    MutableStateErrorCode.WrongWritePasswordError),
                AttemptWriteReadOnlyException _ => ErrorResponseBuilder.MutableStateError(message,
                    MutableStateErrorCode.AttemptWriteReadOnlyError),
                KeyAlreadyExistsException _ => ErrorResponseBuilder.MutableStateError(message,
                    MutableStateErrorCode.KeyAlreadyExistsError),
                _ => throw error
            };
        }
    }
}
