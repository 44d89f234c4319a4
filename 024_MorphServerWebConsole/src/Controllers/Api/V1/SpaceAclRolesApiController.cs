/*
 * Manages the roles defined for one space, which the space-context filter resolves into the
 * current context. Reads go directly to the roles query service with a RoleScope built from the
 * space name. Writes are built as commands, wrapped with the initiator context and cancellation
 * token, and awaited on the event bus pipe. Create and patch turn known domain exceptions into
 * field errors that name Name or InitFromRoleId. The include query value is passed to the DTO
 * builders on reads and on the create and patch responses, so it shapes every role body returned.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.FSharp.Core;
using Morph.Server.Dto.V1.IdentityManagement.Roles;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.FSContracts;
using Morph.Server.WebConsole.DtoBuilders.V1.IdentityManagement.Roles;
using Morph.Server.WebConsole.Filters;
using Morph.Server.Dto.V1.IdentityManagement.RolePermissionDependencies;

namespace Morph.Server.WebConsole.Controllers.Api.V1;

[AuthorizeAccessRoles(Policy = AccessPolicies.AdminAccess)]
[Route("api/v1/space/{spaceid}/space-acl/roles")]
[ServiceFilter(typeof(RequireSpaceContextAttribute))]
public class SpaceAclRolesApiController : BaseApiController
{
    private readonly ICurrentContext _currentContext;

    private readonly IEventBusPipe<SpaceAclRolesApiController> _eventBusPipe;

    private readonly IRolesQueryService _rolesQueryService;

    public SpaceAclRolesApiController(
        ICurrentContext currentContext,
        IEventBusPipe<SpaceAclRolesApiController> eventBusPipe,
        IRolesQueryService rolesQueryService)
    {
        _currentContext = currentContext;
        _eventBusPipe = eventBusPipe;
        _rolesQueryService = rolesQueryService;
    }

    [HttpGet]
    public async Task<IActionResult> List(
        [FromQuery(Name = "include")] RoleSegmentDto include)
    {
        // The scope is built from the space name in the context, so only that space's roles are
        // listed.
        var roleScope = RoleScope.ForSpace(_currentContext.Space.Name);
        var rolesFromDb = await _rolesQueryService.GetAll(roleScope, null);

        var dto= RolesListDtoBuilder.ToDto(rolesFromDb, include);
        
        return Ok(dto);
    }

    [HttpGet("{roleId:rl}")]
    public async Task<IActionResult> GetRole([FromRoute(Name = "roleId")] string roleIdRaw, [FromQuery(Name = "include")] RoleSegmentDto include)
    {
        var roleId = RoleId.FromString(roleIdRaw);
        var roleScope = RoleScope.ForSpace(_currentContext.Space.Name);
        // The lookup returns an option, and None becomes a not-found response instead of an
        // exception.
        var roleEntityOption = await _rolesQueryService.TryFindRoleAsync(roleScope, roleId, null);
        if (roleEntityOption.IsNone())
        {
            return ErrorResponseBuilder.NotFound("Role not found");
        }

        var dto = RoleDtoBuilder.ToDto(roleEntityOption.Value, include);
        
        return Ok(dto);
    }

    [HttpPost]
    public async Task<IActionResult> CreateRole([FromBody] RoleCreateRequestDto requestDto, [FromQuery(Name = "include")] RoleSegmentDto include, CancellationToken cancellationToken)
    {
        // A null or empty InitFromRoleId becomes None; any other value is parsed with
        // RoleId.FromString. For example, "" gives None. Name goes through TrimmedOrEmptyString
        // and Notes through SomeTrimmed before the command is built.
        var command = new CreateRole(
            InitFromRoleId: requestDto.InitFromRoleId.SomeIfNotNullOrEmptyString().OptionMap(RoleId.FromString),
            RoleType: RoleTypeDtoBuilder.FromDto(requestDto.RoleType),
            Content: new RoleContent(
                Name: requestDto.Name.TrimmedOrEmptyString(),
                Notes: requestDto.Notes.SomeTrimmed(),
                Permissions: RolePermissionsConfigurationDtoBuilder.ToModel(requestDto.Permissions)),
            SpaceName: _currentContext.Space.Name);
        
        var cmd = new CreateRoleAwaitableCommand(_currentContext.InitiatorContext, command, cancellationToken);
        try
        {
            // The awaited container carries the created role entity in Data, which is rendered
            // with the same include as reads.
            var resultContainer = await _eventBusPipe.AwaitEvent(cmd);
            var roleEntity = resultContainer.Data;
            var dto = RoleDtoBuilder.ToDto(roleEntity, include);
            return Ok(dto);
        }
        catch (RoleNameAlreadyUsed ex)
        {
            return ErrorResponseBuilder.MalformedValue("Name", ex.Message);
        }
        catch (InheritedRoleNotFound ex)
        {
            return ErrorResponseBuilder.MalformedValue("InitFromRoleId", ex.Message);
        }
        catch (WrongRoleNameValue ex)
        {
            return ErrorResponseBuilder.MalformedValue("Name", ex.Message);
        }
    }

    [HttpPatch("{roleId:rl}")]
    public async Task<IActionResult> PatchRole(
        [FromRoute(Name = "roleId")] string roleIdRaw,
        [FromBody] JsonPatchDocument<RoleUpdateRequestDto> patchDocument,
        [FromQuery(Name = "include")] RoleSegmentDto include, CancellationToken cancellationToken)
    {
        // The command carries a function from a role entity to either new content or the collected
        // errors. The patch is therefore applied to whichever entity the command supplies, not to
        // one this controller loads.
        var command = new PatchRole(
            RoleId.FromString(roleIdRaw), 
            _currentContext.Space.Name,
            roleEntity =>
            {
                // The patch targets an update DTO built from the entity, so paths the document
                // does not touch keep the entity's current values.
                var updateDto = RoleDtoBuilder.ToUpdateDto(roleEntity);
                // ApplyTo records patch errors in ModelState, and TryValidateModel then adds
                // validation failures to the same dictionary. As a result, one check of IsValid
                // covers both kinds of error.
                patchDocument.ApplyTo(updateDto, ModelState);

                TryValidateModel(updateDto);
                if (!ModelState.IsValid)
                {
                    // ModelState itself is returned as the error value, and the caller below casts
                    // it back to ModelStateDictionary.
                    return FSharpResult<RoleContent, object>.NewError(ModelState);
                }

                var contentData = RoleDtoBuilder.ToContentData(updateDto);
                return FSharpResult<RoleContent, object>.NewOk(contentData);
            }
        );
       
        var cmd = new PatchRoleAwaitableCommand(_currentContext.InitiatorContext, command, cancellationToken);
        try
        {
            var resultContainer = await _eventBusPipe.AwaitEvent(cmd);
            // An Error result holds the ModelState produced by the function above and is returned
            // as bad arguments.
            if (resultContainer.Data.IsError)
            {
                return ErrorResponseBuilder.BadArguments(resultContainer.Data.ErrorValue as ModelStateDictionary, null);
            }

            var roleEntity = resultContainer.Data.ResultValue;
            var dto = RoleDtoBuilder.ToDto(roleEntity, include);
            return Ok(dto);
        }
        catch (RoleNameAlreadyUsed ex)
        {
            return ErrorResponseBuilder.MalformedValue("Name", ex.Message);
        }
        catch (WrongRoleNameValue ex)
        {
            return ErrorResponseBuilder.MalformedValue("Name", ex.Message);
        }
    }

    [HttpDelete("{roleId:rl}")]
    public async Task<IActionResult> DeleteRole([FromRoute(Name = "roleId")] string roleIdRaw, CancellationToken cancellationToken)
    {
        // Besides the role id and space name, deletion also receives the space's access config
        // from the current context.
        var command = new DeleteRole(RoleId.FromString(roleIdRaw), _currentContext.Space.Name, _currentContext.Space.SpaceAccessConfig);
        
        var cmd = new DeleteRoleAwaitableCommand(_currentContext.InitiatorContext, command, cancellationToken);
        await _eventBusPipe.AwaitEvent(cmd);
        return NoContent();
    }
}
