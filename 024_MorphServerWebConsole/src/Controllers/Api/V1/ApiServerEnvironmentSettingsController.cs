/*
 * Changes the custom API server environment settings of the current space, either by full
 * replacement (PUT) or by JSON Patch (PATCH). Both actions check configuration permission,
 * validate their input, and send the orchestrator an UpdateEnvironmentRequest. That request
 * carries the new settings model and the version condition taken from the request. The reply holds
 * the settings as they are after the update, together with their ETag. PATCH applies the patch to
 * a DTO built from the current settings, so fields the patch does not touch keep their values.
 * When the patch is only a replace of environmentFilesPath, PATCH also checks that the folder
 * exists on the space's computing agent and asks for an environment reload.
 */
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.JsonPatch.Operations;
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.CustomApiServer;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.V1.CustomApiServer.Environments;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels;
using Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1;

[Route("api/v1/space/{spaceid}/api-server/environment/settings")]
[TrackRecentSection(TrackedFeature.CustomApiServer)]
public class ApiServerEnvironmentSettingsController : FeatureBaseApiController
{
    private readonly IApiServerModulesOrchestrator _apiServerModulesOrchestrator;

    private readonly ICurrentContext _currentContext;

    private readonly IAuthorizationService _authorizationService;
    
    public ApiServerEnvironmentSettingsController(IApiServerModulesOrchestrator apiServerModulesOrchestrator, 
        ICurrentContext currentContext,
        IAuthorizationService authorizationService)
    {
        _apiServerModulesOrchestrator = apiServerModulesOrchestrator;
        _currentContext = currentContext;
        _authorizationService = authorizationService;
    }
    
    [HttpPut]
    public async Task<IActionResult> Update(
        [FromBody] ApiEnvironmentSettingsDto request, CancellationToken cancellationToken)
    {
        var space = _currentContext.Space;
        var inspectPermissions = await _authorizationService.AuthorizeAsync(
            _currentContext.InitiatorContext,
            new FSLogic.Authorization.Resources.SpaceResource(space),
            FSLogic.Authorization.Operations.CustomApiServerOperations.ConfigurationRequirements, cancellationToken);
        if (!inspectPermissions.Succeeded)
        {
            return Challenge(_currentContext);
        }
        // Model validation comes after authorization, so an unauthorized caller gets a challenge
        // even when the body is invalid.
        if (!ModelState.IsValid)
        {
            return ErrorResponseBuilder.BadArguments(ModelState);
        }
        // The reload flag is always false for PUT, even when the body changes the environment
        // files path.
        var newModule = await _apiServerModulesOrchestrator.UpdateConfigurationAsync(
            _currentContext.InitiatorContext, space, new UpdateEnvironmentRequest(
                ApiEnvironmentSettingsDtoBuilder.ToModel(request), GetDocumentVersionMatchCondition(), false));

        var dto = ApiEnvironmentSettingsDtoBuilder.ToDto(newModule.Environment.Settings);
        // The reply is built from the module the orchestrator returns, not from the request, so it
        // shows what was actually stored.
        return OkWithDocumentVersionETag(dto, newModule.Environment.Settings);
    }
    
    [HttpPatch]
    public async Task<IActionResult> Patch(
        [FromBody] JsonPatchDocument<ApiEnvironmentSettingsDto> patch, 
        [FromServices] IComputingAgentResolvingService agentResolvingService,
        CancellationToken cancellationToken)
    {
        var space = _currentContext.Space;
        var inspectPermissions = await _authorizationService.AuthorizeAsync(
            _currentContext.InitiatorContext,
            new FSLogic.Authorization.Resources.SpaceResource(space),
            FSLogic.Authorization.Operations.CustomApiServerOperations.ConfigurationRequirements, cancellationToken);
        if (!inspectPermissions.Succeeded)
        {
            return Challenge(_currentContext);
        }
        // The agent is resolved on every call, but it is used only for the folder check further
        // down.
        var agent = agentResolvingService.ResolveAgent(space);     
        var optionApiEnvironment  = _apiServerModulesOrchestrator.GetFor(space)
            .OptionMap(x => x.Environment);
        if (optionApiEnvironment.IsNone())
        {
            return ErrorResponseBuilder.NotFound("Environment not found");
        }

        // Example: a patch with a single replace of "/EnvironmentFilesPath" gives true, because
        // the comparison ignores case. The same replace together with any other operation gives
        // false, and so does an add or remove on that path; in those cases no folder check and no
        // reload happen.
        var forceEnvironmentReload = patch.Operations.Exists(
                                         x => x.OperationType == OperationType.Replace
                                              && x.path.Equals(
                                                  "/environmentFilesPath",
                                                  StringComparison.InvariantCultureIgnoreCase))
                                     && patch.Operations.Count == 1;
        var dto = ApiEnvironmentSettingsDtoBuilder.ToDto(optionApiEnvironment.Value.Settings);
        // ApplyTo records patch errors in ModelState, such as a path that does not exist on the
        // DTO, instead of throwing.
        patch.ApplyTo(dto, ModelState);
        // The return value is ignored on purpose, because the DTO's validation errors land in
        // ModelState and are checked together below.
        TryValidateModel(dto);
        if (forceEnvironmentReload)
        {
            // The normalized path is used for the existence check and the error message, but the
            // DTO still holds the path as patched, and that is the value passed to ToModel.
            var path = PathUtilityHelper.NormalizePathBackslash(dto.EnvironmentFilesPath);
            // CancellationToken.None means the folder check ignores the request's cancellation
            // token.
            var exists = await agent.FileSystem.DirectoryExistsAsync(path, CancellationToken.None);
            if (!exists)
            { // delayed validation
                // The error is keyed by the property name, so it sits next to any error that
                // attribute validation reports for the same field.
                ModelState.AddModelError(nameof(dto.EnvironmentFilesPath), $"Base folder '{path}' not found.");
            }
        }
        // This single check returns patch, attribute and folder errors together, before any update
        // is attempted.
        if (!ModelState.IsValid)
        {
            return ErrorResponseBuilder.BadArguments(ModelState);
        }

        // The reload flag passed here is true only for a patch that does nothing but replace the
        // environment files path.
        var newModule = await _apiServerModulesOrchestrator.UpdateConfigurationAsync(
            _currentContext.InitiatorContext, space, new UpdateEnvironmentRequest(
                ApiEnvironmentSettingsDtoBuilder.ToModel(dto), GetDocumentVersionMatchCondition(), forceEnvironmentReload));

        var resultDto = ApiEnvironmentSettingsDtoBuilder.ToDto(newModule.Environment.Settings);
        return OkWithDocumentVersionETag(resultDto, newModule.Environment.Settings);
    }
}
