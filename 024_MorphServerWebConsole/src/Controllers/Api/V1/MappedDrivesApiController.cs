/*
 * Serves admin endpoints for the drive mappings of a run-as account, identified by the GUID in the
 * route. Each action resolves the account's computing agent through IRunAsAccountsManager and
 * returns 404 "Account not found" when there is none. Otherwise it delegates to that agent's
 * DriveMappingManager. List, unmap, undo and map shape their responses with MappedDriveDtoBuilder,
 * passing both the manager's result and the agent. Refresh returns 204 with no body. Only list and
 * availableDrives are allowed without a licence.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.Dto.V1.Admin.MappedDrives;
using Morph.Server.FSLogic.Models.DriveMapping;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.Controllers.Api.V1;

/// <summary>
/// The :guid constraint means a non-GUID id matches no route, so the request never reaches these
/// actions.
/// </summary>
[Route("api/v1/admin/runasaccounts/{id:guid}/mappeddrives")]
[AuthorizeAccessRoles(Policy = "AdminAccess")]
public class MappedDrivesApiController : BaseApiController
{
    private readonly IRunAsAccountsManager _runAsAccountsManager;

    public MappedDrivesApiController(IRunAsAccountsManager runAsAccountsManager)
    {
        _runAsAccountsManager = runAsAccountsManager;
    }
    
    [HttpGet]
    [AllowNoLicenceAccess]
    public IActionResult List(Guid id)
    {
        // RunAsAccountRef.FromId wraps the route GUID. The Try pattern returns false for an
        // unknown account instead of throwing.
        if (_runAsAccountsManager.TryGetComputingAgent(RunAsAccountRef.FromId(id), out var computingAgent))
        {
            // List reads the manager's Items as they are and does not call RefreshDrivesAsync; a
            // client must call the refreshDrives action separately first.
            var mappedDrives = computingAgent.DriveMappingManager.Items;
            var dto = MappedDriveDtoBuilder.BuildDto(mappedDrives, computingAgent);
            return Ok(dto);
        }
        
        return ErrorResponseBuilder.NotFound("Account not found");
    }

    [HttpPost("refreshDrives")]
    public async Task<IActionResult> RefreshDrives(Guid id, CancellationToken cancellationToken)
    {
        if (_runAsAccountsManager.TryGetComputingAgent(RunAsAccountRef.FromId(id), out var computingAgent))
        {
            // The refresh result is not returned. Callers list again to see the updated drives.
            await computingAgent.DriveMappingManager.RefreshDrivesAsync(cancellationToken);

            return NoContent();
        }
        
        return ErrorResponseBuilder.NotFound("Account not found");
    }

    [AllowNoLicenceAccess]
    [HttpGet("availableDrives")]
    public async Task<IActionResult> GetAvailableDrives(Guid id, CancellationToken cancellationToken)
    {
        if (_runAsAccountsManager.TryGetComputingAgent(RunAsAccountRef.FromId(id), out var computingAgent))
        {
            // The drives the manager reports as available for a new mapping are returned under
            // Values.
            var dto = new AvailableDrivesListDto
            {
                Values = await computingAgent.DriveMappingManager.GetAvailableDrivesForMappingAsync(cancellationToken),
            };
            return Ok(dto);
        }
        
        return ErrorResponseBuilder.NotFound("Account not found");
    }

    [HttpPost("unmap")]
    public async Task<IActionResult> UnMapDrive([FromBody] UnmapDriveRequestDto requestDto, Guid id, CancellationToken cancellationToken)
    {
        if (_runAsAccountsManager.TryGetComputingAgent(RunAsAccountRef.FromId(id),
                out var computingAgent))
        {
            // The mapping is identified by the request's Guid and Drive. The builder turns the
            // manager's operation result into the response body.
            var operationResult = await computingAgent.DriveMappingManager
                .UnmapDriveAsync(new UnMapDriveRequest(requestDto.Guid, requestDto.Drive), cancellationToken);
            
            var dto = MappedDriveDtoBuilder.BuildDto(operationResult, computingAgent);
            
            return Ok(dto);
        }
        
        return ErrorResponseBuilder.NotFound("Account not found");
    }
    
    [HttpPost("undoDriveRemoval")]
    public async Task<IActionResult> UndoDriveRemoval([FromBody] UndoDriveRemovalRequestDto requestDto, Guid id, CancellationToken cancellationToken)
    {
        if (_runAsAccountsManager.TryGetComputingAgent(RunAsAccountRef.FromId(id),
                out var computingAgent))
        {
            // Undo takes the same Guid and Drive pair as unmap and returns a result in the same
            // shape, so a client can reverse an unmap.
            var operationResult = await computingAgent.DriveMappingManager.UndoRemovalAsync(new UndoDriveRemovalRequest(requestDto.Guid, requestDto.Drive), cancellationToken);
            var dto = MappedDriveDtoBuilder.BuildDto(operationResult, computingAgent);
            
            return Ok(dto);
        }
        
        return ErrorResponseBuilder.NotFound("Account not found");
    }
    
    [HttpPost("map")]
    public async Task<IActionResult> MapDive([FromBody] MapDriveRequestDto requestDto, Guid id, CancellationToken cancellationToken)
    {
        if (_runAsAccountsManager.TryGetComputingAgent(RunAsAccountRef.FromId(id),
                out var computingAgent))
        {
            // The request DTO is converted to the manager's service model before mapping, and the
            // outcome is shaped the same way as the other mutating actions.
            var serviceModel = MappedDriveDtoBuilder.ToServiceRequest(requestDto);
            var mapResult = await computingAgent.DriveMappingManager.MapDriveAsync(serviceModel, cancellationToken);

            var dto = MappedDriveDtoBuilder.BuildDto(mapResult, computingAgent);
            
            return Ok(dto);
        }
        
        return ErrorResponseBuilder.NotFound("Account not found");
    }
}
