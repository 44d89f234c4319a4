/*
 * Reports the RAM usage of one space: the initiator must be authorized for the Status operation on
 * the current space, then the memory usage service is queried by space name and its optional
 * result becomes either a RAM DTO or a general error.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1;

[Route("api/v1/space/{spaceid}/usage-metrics")]
public class SpaceUsageMetricsController : FeatureBaseApiController
{
    private readonly ICurrentContext _currentContext;
    private readonly IAuthorizationService _authorizationService;

    public SpaceUsageMetricsController(
        ICurrentContext currentContext,
        IAuthorizationService authorizationService
        )
    {
        _currentContext = currentContext;
        _authorizationService = authorizationService;
    }

    [HttpGet("ram")]
    [AllowNoLicenceAccess]
    public async Task<IActionResult> SpaceRam([FromServices] IAgentsMemoryUsageService memoryUsageService)
    {
        var space = _currentContext.Space;
        //check rights to access this record
        if (!(await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,new SpaceResource(space), SpaceOperations.Status)).Succeeded)
        {
            // A failed authorization returns a challenge instead of any usage data.
            return Challenge(_currentContext, $"SpaceRam forbidden. No space access");
        }

        // Match resolves the option: Some yields 200 with only its ram part converted by
        // ComputerRamUsageDtoBuilder, and None yields a general error saying RAM usage could not
        // be detected.
        return memoryUsageService.GetSpaceMemoryUsageInfo(_currentContext.Space.Name).Match(
            x => Ok(ComputerRamUsageDtoBuilder.ToDto(x.ram)),
            () => ErrorResponseBuilder.GeneralError("Unable to detect RAM usage")
        );
    }
}
