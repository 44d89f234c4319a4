/*
 * Serves HTTP endpoints for one space's web access list: listing, adding, updating, batch
 * upserting, batch deleting, suspending and activating entries. Every action first authorizes the
 * current initiator against a WebSpaceResource built from the current space, using an operation
 * specific to that action, and returns a Challenge if that fails. Listing reads directly: it
 * resolves the space's gateway link and asks the sync client for all users. Each change maps its
 * request DTO to a command, wraps the command in an awaitable request, and waits on the event bus
 * pipe for the resulting event. Add and batch upsert turn gateway validation exceptions into a
 * malformed "Email" response.
 */
using JetBrains.Annotations;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.Dto.V1.WebAutomation.WebSpaceAcl;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Internal.Events;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.WebHooks.Exceptions;
using Morph.Server.FSLogic.WebHooks.Interfaces;
using Morph.Server.WebConsole.DtoBuilders.V1.WebAutomation;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using FSharpResult = Microsoft.FSharp.Core.FSharpResult<Morph.Server.FSLogic.Models.WebHookGateway.WebSpaceLink, System.Exception>;

namespace Morph.Server.WebConsole.Controllers.Api.V1;

/// <summary>
/// Actions never bind spaceid as a parameter; each one reads the space from _currentContext
/// instead.
/// </summary>
[Route("api/v1/space/{spaceid}/web-automation/web-space-acl")]
[UsedImplicitly]
[TrackRecentSection(TrackedFeature.WebAutomation)]
public class GatewayWebSpaceAclApiController : FeatureBaseApiController
{
    /// <summary>
    /// Supplies both the space and the initiator context, and every action passes these on to
    /// authorization and to its event-bus request.
    /// </summary>
    private readonly ICurrentContext _currentContext;
    private readonly IAuthorizationService _authorizationService;
    /// <summary>
    /// Carries every change request; AwaitEvent returns the event produced for a request, and
    /// callers read that event's Data.
    /// </summary>
    private readonly IEventBusPipe<GatewayWebSpaceAclApiController> _eventBusPipe;
    private readonly IWebAutomationFeatureResolver _webAutomationFeatureResolver;

    public GatewayWebSpaceAclApiController(
        ICurrentContext currentContext,
        IAuthorizationService authorizationService,
        IEventBusPipe<GatewayWebSpaceAclApiController> eventBusPipe,
        IWebAutomationFeatureResolver webAutomationFeatureResolver)
    {
        _currentContext = currentContext;
        _authorizationService = authorizationService;
        _eventBusPipe = eventBusPipe;
        _webAutomationFeatureResolver = webAutomationFeatureResolver;
    }

    /// <summary>
    /// The retriever and sync client are injected into this action only, through FromServices, so
    /// the other actions do not depend on them.
    /// </summary>
    [HttpGet("")]
    [AllowNoLicenceAccess]
    public async Task<IActionResult> GetList(
        [FromServices] IWebAutomationConfigurationRetriever webAutomationConfigurationRetriever,
        [FromServices] IWebSpaceAclSyncClient webSpaceAclSyncClient,
        CancellationToken cancellationToken)
    {
        var space = _currentContext.Space;
        var listAuthorization = await _authorizationService
            .AuthorizeAsync(
                _currentContext.InitiatorContext,
                new FSLogic.Authorization.Resources.WebSpaceResource(space),
                FSLogic.Authorization.Operations.WebSpaceAclOperations.ListAcl);

        if (!listAuthorization.Succeeded)
            return Challenge(_currentContext);

        // The link is looked up by space name and comes back as an F# result, holding either a
        // WebSpaceLink or an exception.
        var webSpaceLinkResult = await webAutomationConfigurationRetriever.RetrieveWebSpaceLinkAsync(
                space.Name, cancellationToken)
            .ConfigureAwait(false);

        // When the link resolves, its gatewayWebSpaceFqn identifies the gateway web space whose
        // users are fetched and then mapped to a list DTO.
        if (webSpaceLinkResult.IsOk)
        {
            var result = await webSpaceAclSyncClient.GetAllWebSpaceUsersAsync(
                    webSpaceLinkResult.ResultValue.gatewayWebSpaceFqn,
                    cancellationToken)
                .ConfigureAwait(false);

            WebSpaceAclListDto resultDto = WebSpaceAclListDtoMapper.ToDto(result);
            return Ok(resultDto);
        }
        
        // When the link lookup fails, the message of the exception it carries becomes a general
        // error response, and the sync client is never called.
        return ErrorResponseBuilder.GeneralError(webSpaceLinkResult.ErrorValue.Message);
    }
    
    /// <summary>
    /// Add a user to web acl    
    /// </summary>
    [HttpPost("user")]
    public async Task<IActionResult> AddSingleUser([FromBody] WebSpaceAclItemAddRequestDto requestDto, CancellationToken cancellationToken)
    {
        var space = _currentContext.Space;
        var authorization = await _authorizationService
        .AuthorizeAsync(
            _currentContext.InitiatorContext,
            new FSLogic.Authorization.Resources.WebSpaceResource(space),
            FSLogic.Authorization.Operations.WebSpaceAclOperations.AddSingleUser);

        if (!authorization.Succeeded)
            return Challenge(_currentContext);

        // The space name from the context goes into the command together with the body, so a
        // caller cannot target another space through the DTO.
        var command = WebSpaceAclItemDtoMapper.ToAddWebSpaceAclEmailCommand(space.Name, requestDto);

        // The request carries the initiator and the cancellation token, so waiting on the pipe can
        // stop when the HTTP request is aborted.
        var request = new AddWebSpaceAclEmailAwaitableRequest(
            _currentContext.InitiatorContext, command, cancellationToken);

        try
        {
            // Validation failures reach this code as a GatewayDataValidationException thrown from
            // the await; any other exception propagates out of the action.
            var @event = await _eventBusPipe
                .AwaitEvent(request);
            
            WebSpaceAclItemDto resultDto = WebSpaceAclItemDtoMapper.ToDto(@event.Data);
            return Ok(resultDto);
        }
        catch (GatewayDataValidationException exception)
        {
            // Only the first error and its first message are reported, so the handler relies on
            // the exception carrying at least one of each; both branches answer under the field
            // name "Email".
            if (exception.Errors[0] is GatewayWebSpaceAclEmailValidationError error)
            {
                return ErrorResponseBuilder.MalformedValue("Email", error.ErrorMessage[0]);
            }
            return ErrorResponseBuilder.MalformedValue("Email", exception.Errors[0].ErrorMessage[0]);
        }
        
    }
    
    /// <summary>
    /// The route id names the entry to change; the space name and the body are combined with it
    /// into the update command.
    /// </summary>
    [HttpPut("user/{id}")]
    public async Task<IActionResult> Put(string id, [FromBody] WebSpaceAclItemUpdateRequestDto requestDto, CancellationToken cancellationToken)
    {
        var space = _currentContext.Space;
        var authorization = await _authorizationService
            .AuthorizeAsync(
                _currentContext.InitiatorContext,
                new FSLogic.Authorization.Resources.WebSpaceResource(space),
                FSLogic.Authorization.Operations.WebSpaceAclOperations.InitiateUserUpdate);

        if (!authorization.Succeeded)
            return Challenge(_currentContext);

        var command = WebSpaceAclItemDtoMapper.ToUpdateWebSpaceAclEmailCommand(space.Name, id, requestDto);
        
        var request = new UpdateWebSpaceAclEmailAwaitableRequest(
            _currentContext.InitiatorContext, command, cancellationToken);

        // This await is not wrapped in a try block, so any validation exception from the update
        // propagates instead of becoming a field error.
        var updateResult = await _eventBusPipe.AwaitEvent(request);

        // The updated entry in the event data is mapped back to the same item DTO that
        // AddSingleUser returns.
        var result = WebSpaceAclItemDtoMapper.ToDto(updateResult.Data);
        return Ok(result);
    }
    
    /// <summary>
    /// Inserts or updates several email entries in one command; validation errors are reported the
    /// same way as in AddSingleUser.
    /// </summary>
    [HttpPost("batch-upsert-emails")]
    public async Task<IActionResult> BatchUpsertEmails([FromBody] WebSpaceAclBatchUpsertRequestDto requestDto, CancellationToken cancellationToken)
    {
        var space = _currentContext.Space;
        var authorization = await _authorizationService
            .AuthorizeAsync(
                _currentContext.InitiatorContext,
                new FSLogic.Authorization.Resources.WebSpaceResource(space),
                FSLogic.Authorization.Operations.WebSpaceAclOperations.BatchUpsertEmails);

        if (!authorization.Succeeded)
            return Challenge(_currentContext);

        var command = WebSpaceAclBatchUpsertDtoMapper.ToCommand(space.Name, requestDto);
        var request = new BatchUpsertWebSpaceAclEmailAwaitableRequest(
            _currentContext.InitiatorContext, command, cancellationToken);

        try
        {
            var @event = await _eventBusPipe.AwaitEvent(request);
            // The batch outcome in the event data is turned into a response DTO instead of an item
            // DTO.
            var resultDto = WebSpaceAclBatchUpsertDtoMapper.ToResponseDto(@event.Data);
            return Ok(resultDto);
        }
        catch (GatewayDataValidationException exception)
        {
            if (exception.Errors[0] is GatewayWebSpaceAclEmailValidationError error)
            {
                return ErrorResponseBuilder.MalformedValue("Email", error.ErrorMessage[0]);
            }
            return ErrorResponseBuilder.MalformedValue("Email", exception.Errors[0].ErrorMessage[0]);
        }
    }
    
    /// <summary>
    /// Removes several entries through one command; the result is acknowledged with an empty body.
    /// </summary>
    [HttpPost("batch-delete")]
    public async Task<IActionResult> BatchDelete([FromBody] WebSpaceAclBatchDeleteRequestDto requestDto, CancellationToken cancellationToken)
    {
        var space = _currentContext.Space;
        var authorization = await _authorizationService
            .AuthorizeAsync(
                _currentContext.InitiatorContext,
                new FSLogic.Authorization.Resources.WebSpaceResource(space),
                FSLogic.Authorization.Operations.WebSpaceAclOperations.InitiateBatchDelete);

        if (!authorization.Succeeded)
            return Challenge(_currentContext);

        var command = WebSpaceAclBatchDeleteDtoMapper.ToCommand(space.Name, requestDto);
        var request = new BatchDeleteWebSpaceAclAwaitableRequest(
            _currentContext.InitiatorContext, command, cancellationToken);

        // The event is awaited only so that the deletion finishes, or its exception surfaces,
        // before 204 is returned; its data is discarded.
        await _eventBusPipe.AwaitEvent(request);

        return NoContent();
    }
    
    /// <summary>
    /// Batch suspend users
    /// </summary>
    [HttpPost("batch-suspend")]
    public async Task<IActionResult> BatchSuspend([FromBody] WebSpaceAclBatchSuspendRequestDto requestDto, CancellationToken cancellationToken)
    {
        var space = _currentContext.Space;
        var authorization = await _authorizationService
            .AuthorizeAsync(
                _currentContext.InitiatorContext,
                new FSLogic.Authorization.Resources.WebSpaceResource(space),
                FSLogic.Authorization.Operations.WebSpaceAclOperations.InitiateBatchSuspend);

        if (!authorization.Succeeded)
            return Challenge(_currentContext);

        var command = WebSpaceAclBatchSuspendDtoMapper.ToCommand(space.Name, requestDto);
        var request = new BatchSuspendWebSpaceAclAwaitableRequest(
            _currentContext.InitiatorContext, command, cancellationToken);

        // Returning only after this await means 204 is sent once the suspend event has arrived.
        await _eventBusPipe.AwaitEvent(request);

        return NoContent();
    }
    
    /// <summary>
    /// Batch activate/unsuspend users.
    /// </summary>
    [HttpPost("batch-activate")]
    public async Task<IActionResult> BatchActivate([FromBody] WebSpaceAclBatchActivateRequestDto requestDto, CancellationToken cancellationToken)
    {
        var space = _currentContext.Space;
        var authorization = await _authorizationService
            .AuthorizeAsync(
                _currentContext.InitiatorContext,
                new FSLogic.Authorization.Resources.WebSpaceResource(space),
                FSLogic.Authorization.Operations.WebSpaceAclOperations.InitiateBatchActivation);

        if (!authorization.Succeeded)
            return Challenge(_currentContext);

        var command = WebSpaceAclBatchActivateDtoMapper.ToCommand(space.Name, requestDto);
        var request = new BatchActivateWebSpaceAclAwaitableRequest(
            _currentContext.InitiatorContext, command, cancellationToken);

        // The activation event's data is ignored; only completion of the wait matters before
        // NoContent.
        await _eventBusPipe.AwaitEvent(request);

        return NoContent();
    }
}
