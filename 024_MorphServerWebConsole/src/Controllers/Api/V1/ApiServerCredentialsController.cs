/*
 * Lists, generates and deletes the API server credentials of the current space. Every action
 * follows the same order. It reads the space from the current context, authorizes the initiator
 * against the custom API server configuration requirements on a SpaceResource, and only then asks
 * the credentials service for that space's store through GetForSpace. Creation is the only path
 * that returns the raw credential value, packed into the response DTO together with the stored
 * credential.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.Dto.V1.CustomApiServer.Credentials;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiServerAuthentication;
using Morph.Server.BusinessLogic.Services.CustomApiServer;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiServerCredentials;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Platform;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;
using Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1;

/// <summary>
/// The {spaceid} route segment is not an action parameter; each action takes the space from
/// _currentContext.Space instead.
/// </summary>
[Route("api/v1/space/{spaceid}/api-server/credentials")]
[TrackRecentSection(TrackedFeature.CustomApiServer)]
public class ApiServerCredentialsController : FeatureBaseApiController
{
    #region Dependencies

    private readonly IApiServerModulesOrchestrator _apiServerModulesOrchestrator;
    private readonly IApiServerCredentialsService _apiServerCredentialsService;
    private readonly ICurrentContext _currentContext;
    private readonly IAuthorizationService _authorizationService;
    private readonly IApiServerPlatformService _apiServerPlatformService;

    public ApiServerCredentialsController(IApiServerModulesOrchestrator apiServerModulesOrchestrator,
        IApiServerCredentialsService apiServerCredentialsService,
        ICurrentContext currentContext,
        IAuthorizationService authorizationService,
        IApiServerPlatformService apiServerPlatformService)
    {
        _apiServerModulesOrchestrator = apiServerModulesOrchestrator;
        _apiServerCredentialsService = apiServerCredentialsService;
        _currentContext = currentContext;
        _authorizationService = authorizationService;
        _apiServerPlatformService = apiServerPlatformService;
    }

    #endregion

    [HttpGet]
    [AllowNoLicenceAccess]
    public async Task<IActionResult> GetAll(System.Threading.CancellationToken cancellationToken)
    {
        var space = _currentContext.Space;

        var resource = new SpaceResource(space);
        // The request's token is passed to authorization, so a cancelled request can stop here
        // before credentials are read.
        var authResult = await _authorizationService.AuthorizeAsync(
            _currentContext.InitiatorContext, resource, CustomApiServerOperations.ConfigurationRequirements, cancellationToken);
        // On failed authorization the action returns Challenge and never touches the credentials
        // store.
        if (!authResult.Succeeded) return Challenge(_currentContext);

        // GetForSpace scopes the service to this space, so credentials of other spaces are never
        // listed.
        var credentials = _apiServerCredentialsService.GetForSpace(space).GetAll();
        var dto = ApiServerCredentialsListDtoBuilder.ToDto(credentials);

        return Ok(dto);
    }

    /// <summary>
    /// Creates a credential from the request's Name and Notes and returns it once with its raw
    /// value.
    /// </summary>
    [HttpPost("generate")]
    public async Task<IActionResult> Post([FromBody] ApiCredentialCreateRequestDto requestDto, System.Threading.CancellationToken cancellationToken)
    {
        var space = _currentContext.Space;

        var resource = new SpaceResource(space);
        var authResult = await _authorizationService.AuthorizeAsync(
            _currentContext.InitiatorContext, resource, CustomApiServerOperations.ConfigurationRequirements, cancellationToken);
        if (!authResult.Succeeded) return Challenge(_currentContext);

        // CreateNewAsync yields a tuple: the stored credential and the raw data, whose RawValue is
        // put into the response. It gets CancellationToken.None, so the request's token does not
        // reach the creation call.
        var (credential, rawData) = await _apiServerCredentialsService
            .GetForSpace(space)
            .CreateNewAsync(_currentContext.InitiatorContext, requestDto.Name, requestDto.Notes, System.Threading.CancellationToken.None);

        var dto = ApiCredentialCreateResponseDtoBuilder.ToDto(credential, rawData.RawValue);

        return Ok(dto);
    }

    [HttpDelete("{id}")]
    public async Task<IActionResult> Delete(string id, System.Threading.CancellationToken cancellationToken)
    {
        var space = _currentContext.Space;

        var resource = new SpaceResource(space);
        var authResult = await _authorizationService.AuthorizeAsync(
            _currentContext.InitiatorContext, resource, CustomApiServerOperations.ConfigurationRequirements, cancellationToken);
        if (!authResult.Succeeded) return Challenge(_currentContext);

        // The route id is parsed into an ApiCredentialId before the store is asked to remove it.
        var credentialId = ApiCredentialId.FromString(id);

        // Removal also runs with CancellationToken.None rather than the request's token; on return
        // the action answers 204 No Content.
        await _apiServerCredentialsService.GetForSpace(space).RemoveAsync(credentialId, System.Threading.CancellationToken.None);

        return NoContent();
    }
}
