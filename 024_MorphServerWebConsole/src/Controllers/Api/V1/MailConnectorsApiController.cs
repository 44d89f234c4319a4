/*
 * Serves admin endpoints that list the email-capable shared connectors of a space, import one of
 * them into space-independent storage, and remove it again. The list and import actions follow the
 * same path: resolve the space, check the initiator's permission for the space's shared
 * connectors, then call the connector service or manager. Import and remove both rewrite the mail
 * settings through ISettingsManager, storing the imported connector's ID and UTC import time or
 * clearing both. The RequireInitiatorContextAttribute filter runs before every action, ahead of
 * the authorization checks that read _currentInitiatorContext.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.Dto.V1.Admin.Mail;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models.Mail;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1;

[Route("api/v1/admin/mail/connectors")]
[AuthorizeAccessRoles(Policy = "AdminAccess")]
[ServiceFilter(typeof(RequireInitiatorContextAttribute))]
public class MailConnectorsApiController : BaseApiController
{
    private readonly ISpaceSharedConnectorsService _spaceSharedConnectorsService;
    private readonly ISpacelessConnectorManager _spacelessConnectorManager;
    private readonly IAuthorizationService _authorizationService;
    private readonly ICurrentInitiatorContext _currentInitiatorContext;
    private readonly ISpacesManager _spacesManager;

    public MailConnectorsApiController(ISpaceSharedConnectorsService spaceSharedConnectorsService,
        ISpacelessConnectorManager spacelessConnectorManager, IAuthorizationService authorizationService,
        ICurrentInitiatorContext currentInitiatorContext, ISpacesManager spacesManager)
    {
        _spaceSharedConnectorsService = spaceSharedConnectorsService;
        _spacelessConnectorManager = spacelessConnectorManager;
        _authorizationService = authorizationService;
        _currentInitiatorContext = currentInitiatorContext;
        _spacesManager = spacesManager;
    }

    [AllowNoLicenceAccess]
    [HttpGet("list")]
    public async Task<IActionResult> GetEmailConnectorsForSpace(string spaceId, CancellationToken token)
    {
        // The route has no segment for spaceId, so it is bound from the query string. An unknown
        // ID returns 404 before any authorization check.
        var space = _spacesManager.GetSpace(spaceId);
        if (space is null)
        {
            return NotFound("Space not found");
        }

        // Permission is checked against the resolved space with the ListConnectors operation and
        // the current initiator.
        var authorizationResult = await _authorizationService.AuthorizeAsync(_currentInitiatorContext.InitiatorContext,
            new SpaceResource(space), SpaceSharedConnectorsCrudOperations.ListConnectors);

        if (!authorizationResult.Succeeded)
        {
            return Challenge(_currentInitiatorContext,
                "Getting a list of shared connectors for current space is forbidden.");
        }

        // The result is an F# Result: IsError with ErrorValue on failure, ResultValue holding the
        // space's connectors on success.
        var collectionResult = _spaceSharedConnectorsService.GetDataConnectorsCollection(space);
        if (collectionResult.IsError)
        {
            return ErrorResponseBuilder.ComposeSharedConnectorsError("Get list failed", collectionResult.ErrorValue);
        }

        // Only connectors implementing ICanSendEmail are kept. Other connector kinds in the space
        // are silently dropped from the response.
        var emailConnectors = collectionResult.ResultValue
            .OfType<ICanSendEmail>()
            .ToArray();
        
        var list = new List<EmailConnectorDescriptorDto>();
        foreach (ICanSendEmail sendEmail in emailConnectors)
        {
            // Name and Id are null for connectors that are not DataConnectorBase.
            // WillLoseAuthorization is null and IsAuthorized is false for connectors that are not
            // IAuthorizeableDataConnector, because the null Task is replaced by a completed false.
            // Connectors are checked one at a time, each awaited before the next.
            list.Add(new EmailConnectorDescriptorDto()
            {
                Name = (sendEmail as DataConnectorBase)?.Name,
                Id = (sendEmail as DataConnectorBase)?.Id,
                WillLoseAuthorization = (sendEmail as IAuthorizeableDataConnector)?.ShouldDeauthOnClone,
                IsAuthorized = await ((sendEmail as IAuthorizeableDataConnector)?.IsAuthorizedAsync(token) ?? Task.FromResult(false))
            });
        }
        return Ok(new EmailConnectorsListDto()
        {
            Connectors = list.ToArray()
        });
    }
    
    [AllowNoLicenceAccess]
    [HttpPost("import")]
    public async Task<IActionResult> ImportConnectorFromSpace([FromBody]EmailImportConnectorDto dto, [FromServices] ISettingsManager settingsManager, CancellationToken token)
    {
        var space = _spacesManager.GetSpace(dto.SpaceId);
        if (space is null)
        {
            return NotFound("Space not found");
        }

        // Import requires the same ListConnectors permission on the source space as listing does.
        var authorizationResult = await _authorizationService.AuthorizeAsync(_currentInitiatorContext.InitiatorContext,
            new SpaceResource(space), SpaceSharedConnectorsCrudOperations.ListConnectors);
        if (!authorizationResult.Succeeded)
        {
            return Challenge(_currentInitiatorContext,
                "Importing a shared connector from this space is forbidden.");
        }

        // Only the connector-not-found outcome stops the request. The other outcomes go on to the
        // settings update and are reported through the response flags.
        var moveResult = await _spacelessConnectorManager.ImportConnectorAsync(space, dto.ConnectorId, token);
        if (moveResult.IsErrorConnectorNotFound)
        {
            return NotFound($"Connector with ID specified not found in space `{space.Name}`");
        }

        // The mail settings now point at the imported connector's ID and record the current UTC
        // time as the import time.
        var mailSettings = new ImportedConnectorProviderConfig(
            FSharpOption<Guid>.Some(dto.ConnectorId), FSharpOption<DateTime>.Some(DateTime.UtcNow));
        
        var saveResult = settingsManager.Update(new SaveMailSettingsRequest(mailSettings, FSharpOption<EmailSendingCommon>.None));

        // The two flags mirror whether the import outcome was the deauthorized case or the
        // needs-manual-reauthorization case.
        return Ok(new EmailImportConnectorSuccessDto()
        {
            WasDeauthorized = moveResult.IsOkDeauthorized,
            NeedsManualReauth = moveResult.IsOkNeedsManualReauthorization
        });
    }
    
    [AllowNoLicenceAccess]
    [HttpPost("remove")]
    public async Task<IActionResult> RemoveConnectorFromSpace([FromBody]EmailRemoveConnectorDto dto, [FromServices] ISettingsManager settingsManager, CancellationToken token)
    {
        // Removal looks up no space and runs no per-space authorization check. The connector is
        // deleted by its ID alone.
        var hasDeleted = await _spacelessConnectorManager.DeleteConnector(dto.ConnectorId, token);

        // The mail settings are cleared before the outcome is checked, so they are reset even when
        // no connector was deleted and the response is 404.
        var mailSettings = new ImportedConnectorProviderConfig(FSharpOption<Guid>.None, FSharpOption<DateTime>.None);
        
        var saveResult = settingsManager.Update(new SaveMailSettingsRequest(mailSettings, FSharpOption<EmailSendingCommon>.None));

        return !hasDeleted ? NotFound("Connector not found") : NoContent();
    }
}
