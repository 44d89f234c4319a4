/*
 * Exposes the server settings over HTTP to admin callers, and both actions are allowed without a
 * licence. GET builds a DTO from the settings manager's current settings and the system folder
 * provider's root. PUT checks the request against the in-process agent's file system and merges it
 * over the current settings. It passes the merged result to the settings manager, then answers
 * with the settings as re-read after the update. Both actions therefore return the same DTO shape.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Exceptions;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.Dto;
using Morph.Server.Dto.V1.Settings;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.WebConsole.Services;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Validators.VLatest;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Morph.Server.WebConsole.Controllers.Api.V1;

[Route("api/v1/settings")]
[AuthorizeAccessRoles(Policy = AccessPolicies.AdminAccess)]
public class SettingsApiController(ISpacesManager spacesManager, ISettingsManager settingsManager, IUserSessionService authSessionService, BusinessLogic.Services.ISystemFolderProvider systemFolderProvider) : BaseApiController
{

    [HttpGet]
    [AllowNoLicenceAccess]
    [ResponseCache(Location = ResponseCacheLocation.None, NoStore = true)]
    public IActionResult Get()
    {
        var responseDto = SettingsDtoBuilder.ToDto(settingsManager.CurrentSettings, systemFolderProvider.Root);
        return Ok(responseDto);
    }

    [HttpPut]
    [AllowNoLicenceAccess]
    [ServiceFilter(typeof(RequireSpaceContextAttribute))]
    public async Task<IActionResult> Put([FromServices] IComputingAgentResolvingService computingAgentResolvingService, [FromServices] IHandleEncoder handleEncoder, [FromServices]ICurrentContext currentContext, [FromBody] ServerSettingsUpdateRequestDto request)
    {
        // The validator fills this list, and a failed validation returns the whole list in a
        // single response.
        var validationErrors = new List<FSLogic.Models.Exceptions.FieldError>();

        // A new validator is built for each request and is given the in-process computing agent's
        // file system to check against.
        var validator = new SettingsValidator(computingAgentResolvingService.GetInProcAgentFileSystem());

        var validationResult = await validator.ValidateAsync(request, validationErrors);
        if (!validationResult)
        {
            return ErrorResponseBuilder.BadArguments(validationErrors, "Multiple errors in request");
        }

        // We fetch the current settings and merge a new doc from request over it
        var currentSettings = settingsManager.CurrentSettings;
        // The handle encoder is passed into the merge, so encoded values in the request go through
        // it before the save request is built.
        var saveRequest = SettingsDtoBuilder.ToSaveRequest(request, handleEncoder, currentSettings);
        try
        {
            settingsManager.Update(currentContext.InitiatorContext, saveRequest);
        }
        catch (SystemFolderNotConfigurableException ex)
        {
            // Return a clear client error instead of unhandled exception (API clients may submit systemFolder)
            return ErrorResponseBuilder.BadArguments(new[] { new FSLogic.Models.Exceptions.FieldError("systemFolder", "System folder should be configured via Hub Monitor and cannot be changed via API.", FSLogic.Models.Exceptions.FieldErrorType.Restricted) }, ex.Message);
        }

        // Settings are read again after Update instead of reusing saveRequest, so the response
        // shows what the manager holds after the change and not what the client sent.
        var responseDto = SettingsDtoBuilder.ToDto(settingsManager.CurrentSettings, systemFolderProvider.Root);
        return Ok(responseDto);
    }
}
