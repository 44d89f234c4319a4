/*
 * Serves the per-space shared connector HTTP API, which lists, creates, updates and deletes
 * connectors and checks write passwords. Actions read the space and the caller from the injected
 * current context and choose a path from the request headers. Clients recognized as V6 go through
 * the capsule write and projection services. Other clients go through the shared connectors
 * service, whose Either result is mapped to a success or an error response. Successful writes
 * enqueue a connector event on the event bus pipe, and the older create and update paths refuse
 * connectors with per-user credentials.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.DataDrivers.RepositoryProviders;
using Morph.DataDrivers.RepositoryProviders.Model;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Capsules;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.Dto.V1.SharedConnectors;
using Morph.Server.FSLogic.Authorization;
using Morph.Server.FSLogic.Authorization.DiscoveryEvaluator;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Events.ConnectorEvents;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.WebConsole.Compatibility;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SharedConnectorCreateRequestDto = Morph.Server.Dto.V1.SharedConnectors.SharedConnectorCreateRequestDto;
using SharedConnectorUpdateRequestDto = Morph.Server.Dto.V1.SharedConnectors.SharedConnectorUpdateRequestDto;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// The spaceid route segment is not bound by any action here, since each action reads the space
    /// from the current context. The two service filters run for the whole controller, and only
    /// GetListAsync and ValidateWritePassword also carry the matching Allow attributes.
    /// </summary>
    [Route("api/v1/space/{spaceid}/connectors")]
    [ProtectionTokenRequired]
    [ServiceFilter(typeof(ForbidLegacyClientsAccessAttribute))]
    [ServiceFilter(typeof(ForbidSp2IncompatibleWriteClientsAttribute))]
    public class SpaceSharedConnectorsApiController : FeatureBaseApiController
    {
        /// <summary>
        /// The projection and write capsule services serve V6 clients, and the shared connectors
        /// service serves every other client format. The authorization service and the current
        /// context are used by almost every action.
        /// </summary>
        private readonly IAuthorizationService _authorizationService;
        private readonly ICurrentContext _currentContext;
        private readonly ISpaceSharedConnectorsService _spaceSharedConnectorsService;
        private readonly ICredentialCapsuleProjectionService _capsuleProjectionService;
        private readonly ICredentialCapsuleWriteService _capsuleWriteService;
        /// <summary>
        /// Writes enqueue their events through this pipe only after the underlying save has
        /// succeeded.
        /// </summary>
        private readonly IEventBusPipe<SpaceSharedConnectorsApiController> _eventBusPipe;


        public SpaceSharedConnectorsApiController(
            IAuthorizationService authorizationService, 
            ICurrentContext currentContext, 
            ISpaceSharedConnectorsService spaceSharedConnectorsService,
            ICredentialCapsuleProjectionService capsuleProjectionService,
            ICredentialCapsuleWriteService capsuleWriteService,
            IEventBusPipe<SpaceSharedConnectorsApiController> eventBusPipe)
        {
            _authorizationService = authorizationService;
            _currentContext = currentContext;
            _spaceSharedConnectorsService = spaceSharedConnectorsService;
            _capsuleProjectionService = capsuleProjectionService;
            _capsuleWriteService = capsuleWriteService;
            _eventBusPipe = eventBusPipe;
        }

        /// <summary>
        /// Requires ListConnectors and then answers in one of three shapes. V6 clients get a
        /// projected list, legacy clients get V4 DTOs, and all other clients get V5 DTOs, with an
        /// optional per-item XML rewrite.
        /// </summary>
        [HttpGet]
        [AllowLegacyClientAccess]
        [AllowSp2IncompatibleAccess]
        public async Task<IActionResult> GetListAsync()
        {
            var space = _currentContext.Space;

            // Authorization runs before the header check, so every client format needs
            // ListConnectors, including the V6 path.
            var authorizationGetResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext,
                new SpaceResource(space),
                SpaceSharedConnectorsCrudOperations.ListConnectors);

            if (!authorizationGetResult.Succeeded)
            {
                return Challenge(_currentContext, "Getting a list of shared connectors for current space is forbidden.");
            }

            // The V6 test comes first, so a request that matches both the V6 and legacy header
            // checks is served the V6 shape. Any exception from the projection or the permission
            // evaluation becomes an error response instead of escaping.
            if (ClientSupportedFeaturesBuilder.IsSharedConnectorsV6Client(this.Request.Headers))
            {
                try
                {
                    var collection = _capsuleProjectionService.GetProjectedConnectors(space,
                        _currentContext.InitiatorContext);

                    // Effective permissions are evaluated for each request from the caller and the
                    // space, then sent as their ToString names.
                    var permissions =
                        SharedConnectorsClientPermissionsDiscoveryEvaluator
                            .Evaluate(_currentContext.InitiatorContext, space)
                            .ToArray();

                    return Ok(new SharedConnectorsListV6Dto
                    {
                        IsWritePasswordRequired = collection.IsWritePasswordRequired,
                        Values = collection.Items.Select(SharedConnectorsDtoBuilder.ToV6Dto).ToList(),
                        UserEffectivePermissions = permissions.Select(x => x.ToString()).ToList()
                    });
                }
                catch (Exception ex)
                {
                    return ErrorResponseBuilder.ComposeSharedConnectorsError("Get list failed", ex);
                }
            }

            // The first Either lambda handles the successful list and the second maps the error,
            // so the legacy and V5 shapes are only built on success.
            var result = _spaceSharedConnectorsService.GetList(space);

            return result.Either(
                 okResult =>
                 {
                    var permissions =
                        SharedConnectorsClientPermissionsDiscoveryEvaluator
                           .Evaluate(_currentContext.InitiatorContext, space)
                           .ToArray();

                    // Both the legacy and the V5 shape carry the same write-password flag and
                    // permission list; only the item DTO builder differs.
                    if (ClientSupportedFeaturesBuilder.IsSharedConnectorsLegacyClient(this.Request.Headers))
                    {
                        return Ok(new SharedConnectorsListV4Dto
                        {
                            IsWritePasswordRequired = okResult.IsWritePasswordRequired,
                            Values = okResult.Items.Select(SharedConnectorsDtoBuilder.ToLegacyDto).ToList(),
                            UserEffectivePermissions = permissions.Select(x => x.ToString()).ToList()
                        });
                    }

                    // The header is read once here, not inside the per-item lambda, so every item
                    // in one response is treated the same way.
                    bool isSp2Incompatible = ClientSupportedFeaturesBuilder.IsSharedConnectorsSp2IncompatibleClient(Request.Headers);

                    return Ok(new SharedConnectorsListV5Dto {
                        IsWritePasswordRequired = okResult.IsWritePasswordRequired,
                        Values = okResult.Items.Select(x =>
                        {
                            var dto = SharedConnectorsDtoBuilder.ToDto(x);
                            if (isSp2Incompatible)
                            {
                                // Only the XmlValue of the V5 DTO is replaced, using the item's Id
                                // and connector name. The V4 and V6 shapes never pass through this
                                // rewrite.
                                dto.ConnectorData.XmlValue = SharedConnectorsSp2WireCompat.RewriteXmlValueToLegacyEncryption(dto.ConnectorData.XmlValue, x.Id, dto.ConnectorData.Name);
                            }

                            return dto;
                        }).ToList(),
                        UserEffectivePermissions = permissions.Select(x => x.ToString()).ToList()
                    });
                },
                error => ErrorResponseBuilder.ComposeSharedConnectorsError("Get list failed", error));
        }

        /// <summary>
        /// V6 clients are handed to CreateConnectorV6 before any authorization call in this method,
        /// so for them permission depends on the Forbidden outcome of the capsule write service. A
        /// null write password hash becomes an empty string for that path.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> CreateConnector([FromBody] SharedConnectorCreateRequestDto requestDto)
        {
            var space = _currentContext.Space;

            if (ClientSupportedFeaturesBuilder.IsSharedConnectorsV6Client(this.Request.Headers))
            {
                var v6Request = new SharedConnectorCreateRequestV6Dto
                {
                    Id = requestDto.Id,
                    ConnectorData = requestDto.ConnectorData,
                    WritePasswordHash = requestDto.WritePasswordHash ?? ""
                };
                return await CreateConnectorV6(v6Request);
            }

            // For non-V6 clients, CreateConnector must be authorized before the per-user check and
            // the service call.
            var authorizationCreateResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext,
                new SpaceResource(space),
                SpaceSharedConnectorsCrudOperations.CreateConnector);

            if (!authorizationCreateResult.Succeeded)
            {
                return Challenge(_currentContext,
                    "Creating a new connector is forbidden for current space");
            }

            // Non-V6 clients may not create per-user connectors. IsPerUserPosted returns false for
            // empty or unparsable XML, so such bodies reach the service, which decides what
            // happens to them.
            if (IsPerUserPosted(requestDto.ConnectorData?.XmlValue))
            {
                return ErrorResponseBuilder.Forbidden(
                    "Creating per-user connectors requires an updated client.");
            }

            // The hash is wrapped with SomeIfNotNullOrEmptyString here, whereas update, delete and
            // validation use SomeIfNotNull. The request Id is passed through as the record id.
            var createRequest = new SharedConnectorCreateRequest(
                new SerializedConnectorData
                {
                    Class = requestDto.ConnectorData.Class,
                    Name = requestDto.ConnectorData.Name,
                    ProjectVersion = requestDto.ConnectorData.ProjectVersion,
                    XmlValue = requestDto.ConnectorData.XmlValue
                },
                userName: IdentityHelper.GetUserName(this.User.Identity, this.HttpContext.Connection.RemoteIpAddress),
                writePasswordHash: requestDto.WritePasswordHash.SomeIfNotNullOrEmptyString(),
                recordId: requestDto.Id);

            var result = _spaceSharedConnectorsService.CreateConnector(space, createRequest, _currentContext.InitiatorContext);

            return result.Either(
                sharedConnector =>
                {
                    // The event name comes from the request data, not from the saved connector.
                    _eventBusPipe.EnqueueEvent(new ConnectorCreatedEvent(_currentContext.InitiatorContext, space, createRequest.ConnectorData.Name));
                    return Ok(SharedConnectorsDtoBuilder.ToDto(sharedConnector));
                },
                errorResult => ErrorResponseBuilder.ComposeSharedConnectorsError("Create data connector failed", errorResult));
        }

        /// <summary>
        /// Maps the capsule create outcome to HTTP results. CancellationToken.None means an aborted
        /// request does not cancel the write. Success returns the freshly projected connector,
        /// Forbidden becomes a challenge, ResyncRequired and unknown outcomes become error
        /// responses, and NotFound passes its message through.
        /// </summary>
        private async Task<IActionResult> CreateConnectorV6(SharedConnectorCreateRequestV6Dto requestDto)
        {
            var space = _currentContext.Space;
            var capsuleRequest = new CapsuleCreateRequest
            {
                ConnectorId = requestDto.Id,
                ConnectorData = new SerializedConnectorData
                {
                    Class = requestDto.ConnectorData.Class,
                    Name = requestDto.ConnectorData.Name,
                    ProjectVersion = requestDto.ConnectorData.ProjectVersion,
                    XmlValue = requestDto.ConnectorData.XmlValue
                },
                WritePasswordHash = requestDto.WritePasswordHash ?? "",
                UserName = Morph.Server.BusinessLogic.Services.Auth.IdentityHelper.GetUserName(this.User.Identity, this.HttpContext.Connection.RemoteIpAddress)
            };

            var result = await _capsuleWriteService.CreateConnectorAsync(space, capsuleRequest, _currentContext.InitiatorContext, CancellationToken.None);
            switch (result.Outcome)
            {
                case CapsuleSaveOutcome.Success:
                    // The created event is enqueued before the projection read. If the projection
                    // then returns null, the response is 404 even though the event is already
                    // queued.
                    _eventBusPipe.EnqueueEvent(new ConnectorCreatedEvent(_currentContext.InitiatorContext, space, capsuleRequest.ConnectorData.Name));
                    var projected = _capsuleProjectionService.GetProjectedConnector(space, requestDto.Id, _currentContext.InitiatorContext);
                    if (projected == null)
                    {
                        return NotFound();
                    }
                    return Ok(SharedConnectorsDtoBuilder.ToV6Dto(projected));
                case CapsuleSaveOutcome.Forbidden:
                    return Challenge(_currentContext, result.ErrorMessage ?? "Not authorized");
                case CapsuleSaveOutcome.ResyncRequired:
                    // ResyncRequired is wrapped in a ResyncRequiredException so the error builder
                    // gets a typed failure, even when ErrorMessage is null.
                    return ErrorResponseBuilder.ComposeSharedConnectorsError("Create data connector failed",
                        new ResyncRequiredException(result.ErrorMessage));
                case CapsuleSaveOutcome.NotFound:
                    return NotFound(result.ErrorMessage);
                default:
                    return ErrorResponseBuilder.ComposeSharedConnectorsError("Create data connector failed",
                        new Exception(result.ErrorMessage ?? "Unknown create error"));
            }
        }

        /// <summary>
        /// Integer record ids on PUT or on the delete route are answered with 204 and do nothing.
        /// The int and guid route constraints keep these requests away from the real actions, and
        /// the action is hidden from API exploration.
        /// </summary>
        [HttpPut("{recordId:int}")]
        [HttpPost("delete/{recordid:int}")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public IActionResult LegacyMethodsHoneypot()
        {
            return new NoContentResult();
        }

        /// <summary>
        /// V6 clients are sent to UpdateConnectorV6 with both save tokens. The other clients pass a
        /// two-way authorization check, the per-user refusal, and then the shared connectors
        /// service.
        /// </summary>
        [HttpPut("{recordId:guid}")]
        public async Task<IActionResult> UpdateConnector([FromBody] SharedConnectorUpdateRequestDto requestDto,
            Guid recordId)
        {
            var space = _currentContext.Space;

            if (ClientSupportedFeaturesBuilder.IsSharedConnectorsV6Client(this.Request.Headers))
            {
                var v6Request = new SharedConnectorUpdateRequestV6Dto
                {
                    ConnectorData = requestDto.ConnectorData,
                    SharedSaveToken = requestDto.SharedSaveToken,
                    CapsuleSaveToken = requestDto.CapsuleSaveToken,
                    WritePasswordHash = requestDto.WritePasswordHash ?? ""
                };
                return await UpdateConnectorV6(v6Request, recordId);
            }

            // Either ConfigureBaseSettings or AuthorizePerSpace is enough, and they are tried in
            // that order until one succeeds.
            if (!await AuthorizeAnyAsync(space, CancellationToken.None,
                SpaceSharedConnectorsCrudOperations.ConfigureBaseSettings,
                SpaceSharedConnectorsCrudOperations.AuthorizePerSpace))
            {
                return Challenge(_currentContext,
                    "Updating connector is forbidden for current space");
            }

            // The per-user lookup returns false for an unknown id, so a missing connector moves on
            // to the service, which reports its own error.
            if (IsPerUserConnector(space, recordId))
            {
                return ErrorResponseBuilder.Forbidden(
                    "This connector uses per-user credentials and requires an updated client.");
            }

            // LastUpdated from the client is passed on unchanged, and the route's recordId is
            // used, not any id in the body.
            var updateRequest = new SharedConnectorUpdateRequest(
                new SerializedConnectorData
                {
                    Class = requestDto.ConnectorData.Class,
                    Name = requestDto.ConnectorData.Name,
                    ProjectVersion = requestDto.ConnectorData.ProjectVersion,
                    XmlValue = requestDto.ConnectorData.XmlValue
                },
                userName: IdentityHelper.GetUserName(this.User.Identity, this.HttpContext.Connection.RemoteIpAddress),
                lastUpdated: requestDto.LastUpdated,
                writePasswordHash: requestDto.WritePasswordHash.SomeIfNotNull(),
                recordId: recordId);

            var result = _spaceSharedConnectorsService.UpdateConnector(space, updateRequest,
                _currentContext.InitiatorContext);

            return result.Either(
                sharedConnector =>
                {
                    _eventBusPipe.EnqueueEvent(new ConnectorUpdatedEvent(_currentContext.InitiatorContext, space, updateRequest.ConnectorData.Name));
                    return Ok(SharedConnectorsDtoBuilder.ToDto(sharedConnector));
                },
                errorResult => ErrorResponseBuilder.ComposeSharedConnectorsError("Update data connector failed", errorResult));
        }

        /// <summary>
        /// A missing ConnectorData becomes an empty EditedXmlValue, so the save service always gets
        /// a non-null string. The hash was already turned into a non-null string by the caller.
        /// </summary>
        private async Task<IActionResult> UpdateConnectorV6(SharedConnectorUpdateRequestV6Dto requestDto,
            Guid recordId)
        {
            var capsuleRequest = new CapsuleSaveRequest
            {
                ConnectorId = recordId,
                EditedXmlValue = requestDto.ConnectorData?.XmlValue ?? string.Empty,
                SharedSaveToken = requestDto.SharedSaveToken,
                CapsuleSaveToken = requestDto.CapsuleSaveToken,
                WritePasswordHash = requestDto.WritePasswordHash
            };

            var result = await _capsuleWriteService.SaveConnectorAsync(_currentContext.Space, capsuleRequest, _currentContext.InitiatorContext, CancellationToken.None);
            switch (result.Outcome)
            {
                case CapsuleSaveOutcome.Success:
                    // The space is read from the context again instead of being cached, the same
                    // as the rest of this method.
                    var projected = _capsuleProjectionService.GetProjectedConnector(_currentContext.Space, recordId, _currentContext.InitiatorContext);
                    if (projected == null)
                    {
                        return NotFound();
                    }
                    // Unlike create, the event name comes from the projected connector after the
                    // save, so a null projection returns 404 and raises no event.
                    _eventBusPipe.EnqueueEvent(new ConnectorUpdatedEvent(_currentContext.InitiatorContext, _currentContext.Space, projected.Original.ConnectorData.Name));
                    return Ok(SharedConnectorsDtoBuilder.ToV6Dto(projected));
                case CapsuleSaveOutcome.Forbidden:
                    return Challenge(_currentContext, result.ErrorMessage ?? "Not authorized");
                case CapsuleSaveOutcome.ResyncRequired:
                    return ErrorResponseBuilder.ComposeSharedConnectorsError("Update data connector failed",
                        new ResyncRequiredException(result.ErrorMessage));
                case CapsuleSaveOutcome.NotFound:
                    return NotFound(result.ErrorMessage);
                default:
                    return ErrorResponseBuilder.ComposeSharedConnectorsError("Update data connector failed",
                        new Exception(result.ErrorMessage ?? "Unknown save error"));
            }
        }

        /// <summary>
        /// Only V6 clients may delete, and others are refused before authorization. The steps run
        /// in order: authorize DeleteConnector, load the projected row for its name, decode the
        /// shared save token into a date, then call the service.
        /// </summary>
        [HttpPost("delete/{recordid:guid}")]
        public async Task<IActionResult> DeleteConnector([FromBody] SharedConnectorDeleteRequestV6Dto requestDto, Guid recordId)
        {
            if (!ClientSupportedFeaturesBuilder.IsSharedConnectorsV6Client(this.Request.Headers))
            {
                return ErrorResponseBuilder.Forbidden(
                    "Deleting shared connectors requires an updated client.");
            }

            var space = _currentContext.Space;

            var authorizationDeleteResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext,
                new SpaceResource(space),
                SpaceSharedConnectorsCrudOperations.DeleteConnector);
            if (!authorizationDeleteResult.Succeeded)
            {
                return Challenge(_currentContext,
                    "Deleting connector is forbidden for current space");
            }

            // A 404 is returned for an unknown id before the token is read. The row's name is used
            // both in the delete request and in the event.
            var row = _capsuleProjectionService.GetProjectedConnector(space, recordId, _currentContext.InitiatorContext);
            if (row == null)
            {
                return NotFound();
            }

            // The initial value is only a placeholder for the out parameter. An unreadable token
            // is reported as a resync-required error and the service is never called.
            var savedDate = new DateTime();
            if (!ConnectorSaveTokenCodec.TryReadShared(requestDto.SharedSaveToken, out savedDate))
            {
                return ErrorResponseBuilder.ComposeSharedConnectorsError("Deleting data connector failed",
                    new ResyncRequiredException(
                        "The connector was modified by someone else. Reload and try again."));
            }

            var deleteRequest = new SharedConnectorDeleteRequest(
                row.Original.ConnectorData.Name,
                savedDate,
                requestDto.WritePasswordHash.SomeIfNotNull(),
                recordId: recordId,
                userName: IdentityHelper.GetUserName(this.User.Identity, this.HttpContext.Connection.RemoteIpAddress));

            var deleteResult = _spaceSharedConnectorsService.DeleteConnector(space, deleteRequest,
                _currentContext.InitiatorContext);

            // The type arguments are written out because the success value is the F# Unit type. On
            // success the response is 204 with no body.
            return deleteResult.Either<Microsoft.FSharp.Core.Unit, Exception, IActionResult>(
                ok =>
                {
                    _eventBusPipe.EnqueueEvent(new ConnectorDeletedEvent(_currentContext.InitiatorContext, space, row.Original.ConnectorData.Name));
                    return NoContent();
                },
                errorResult => ErrorResponseBuilder.ComposeSharedConnectorsError("Deleting data connector failed",
                    errorResult));
        }

        /// <summary>
        /// Each params entry is one requirement array, checked against the same SpaceResource. It
        /// stops at the first success and returns false when none succeed, including when no arrays
        /// are given. The token is passed to every call.
        /// </summary>
        private async Task<bool> AuthorizeAnyAsync(IServerSpace space, CancellationToken token,
            params IAuthorizationRequirement[][] operations)
        {
            var resource = new SpaceResource(space);

            foreach (var operation in operations)
            {
                var result = await _authorizationService.AuthorizeAsync(
                    _currentContext.InitiatorContext, resource, operation, token);
                if (result.Succeeded)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the projected connector for the caller and compares its credential scope with
        /// PerUser. A missing row counts as not per-user.
        /// </summary>
        private bool IsPerUserConnector(IServerSpace space, Guid recordId)
        {
            var row = _capsuleProjectionService.GetProjectedConnector(space, recordId, _currentContext.InitiatorContext);
            if (row == null)
            {
                return false;
            }

            return row.CredentialScope == CSContracts.DataConnectors.Capsules.ConnectorCredentialScope.PerUser;
        }

        /// <summary>
        /// Checking a write password is gated by ListConnectors, not by a write operation. The
        /// service's boolean is returned as IsOk, and a service failure becomes an error response.
        /// </summary>
        [HttpPost("validateWritePassword")]
        [AllowSp2IncompatibleAccess]
        public async Task<IActionResult> ValidateWritePassword([FromBody]ValidateWritePasswordRequestDto requestDto)
        {
            var space = _currentContext.Space;

            var authorizationResult = await _authorizationService.AuthorizeAsync(
                _currentContext.InitiatorContext,
                new SpaceResource(space),
                SpaceSharedConnectorsCrudOperations.ListConnectors);
            if (!authorizationResult.Succeeded)
            {
                return Challenge(_currentContext,
                    "Validation write password is forbidden for current space");
            }

            var request = new SharedConnectorValidateWritePasswordRequest(requestDto.PasswordHash.SomeIfNotNull());

            var result = _spaceSharedConnectorsService.IsWritePasswordValid(space, request);

            return result.Either(
                isValid => Ok(new IsOkOrFailResponseDto
                {
                    IsOk = isValid
                }),
                errorResult => ErrorResponseBuilder.ComposeSharedConnectorsError("Validating write password failed", errorResult));
        }

        /// <summary>
        /// Reads the ConnectorCredentialScope attribute on the root element of the posted XML. Null
        /// or blank input, XML that fails to parse, a missing or blank attribute, or an
        /// unrecognized value all give false. Parsing ignores case, so &lt;C
        /// ConnectorCredentialScope="peruser"/&gt; gives true. Enum.TryParse also accepts numeric
        /// text, which is matched against PerUser's underlying value.
        /// </summary>
        private static bool IsPerUserPosted(string? xmlValue)
        {
            if (string.IsNullOrWhiteSpace(xmlValue))
            {
                return false;
            }

            System.Xml.Linq.XElement? root;
            try
            {
                root = System.Xml.Linq.XDocument.Parse(xmlValue).Root;
            }
            catch
            {
                return false;
            }

            var raw = root?.Attribute("ConnectorCredentialScope")?.Value;
            if (string.IsNullOrWhiteSpace(raw))
            {
                return false;
            }

            return Enum.TryParse(raw, ignoreCase: true, out CSContracts.DataConnectors.Capsules.ConnectorCredentialScope scope)
                   && scope == CSContracts.DataConnectors.Capsules.ConnectorCredentialScope.PerUser;
        }
    }
}
