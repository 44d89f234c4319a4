/*
 * Serves catalog state entities of a space over HTTP: create, preview, full update, JSON Patch
 * update, reading and setting a state's value, and listing state meanings. Most actions authorize
 * against a CatalogItemResource of the State kind using a create, update or execute operation; the
 * meanings list authorizes against the space with CatalogItemsList. Write requests are built by
 * StatesDtoBuilder with the caller's user name and initiator context, run by the state service,
 * and mapped back through CatalogDtoBuilder. A ConstraintException becomes a DisplayName conflict
 * field error and any other exception a metrics error response. Authorization calls use
 * CancellationToken.None, so only the service calls observe the request token.
 */
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.BusinessLogic.Services.DataCatalog;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.Catalog;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
  /// <summary>
  /// TrackRecentSection tags every action of this controller with the DataCatalog feature.
  /// </summary>
  [Route("api/v1/space/{spaceid}/states")]
  [TrackRecentSection(TrackedFeature.DataCatalog)]
  public class SpaceStatesApiController : FeatureBaseApiController
  {
    IAuthorizationService    _authorizationService;
    ISpaceCatalogService     _catalogService;
    ICurrentContext          _currentContext;
    /// <summary>
    /// This service performs all state create, preview, update, patch, value and meaning
    /// operations. _catalogService is used only by the patch action, to load the existing item.
    /// </summary>
    ISpaceCatalogStateService _stateService;

    public SpaceStatesApiController(IAuthorizationService authorizationService
      , ISpaceCatalogService catalogService
      , ICurrentContext currentContext
      , ISpaceCatalogStateService stateService)
    {
      this._authorizationService = authorizationService;
      this._catalogService = catalogService;
      this._currentContext = currentContext;
      this._stateService = stateService;
    }
    [HttpPost]
    [Route("item")]
    public async Task<IActionResult> CreateItemAsync([FromBody] StatesDto dto, CancellationToken token)
    {
      var space = _currentContext.Space;

      var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext
        , new CatalogItemResource(space, CatalogItemHelper.GetCatalogEntityKind(CatalogEntityType.State))
        , CatalogItemOperations.CatalogItemCreate, CancellationToken.None);

      if (!authorizationResult.Succeeded)
      {
        // A denied request goes through the override below, which reports a disabled catalog
        // before falling back to the base challenge.
        return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");
      }
      try
      {
        // The request records the acting user, named from the identity and the connection's remote
        // IP address, together with the initiator context.
        var request = StatesDtoBuilder.ToCreateStateRequest(dto
          , IdentityHelper.GetUserName(this.User.Identity, this.HttpContext.Connection.RemoteIpAddress)
          , _currentContext.InitiatorContext);

        var result = await this._stateService.CreateStateEntity(space, request, token);

        return Ok(CatalogDtoBuilder.ToDto(result));
      }
      catch (ConstraintException constraintException)
      {
        // Any constraint violation is reported against the DisplayName field as a conflict with an
        // existing resource, whatever the exception message says.
        return BuildCreateStateErrorResponse("DisplayName", constraintException);
      }
      catch (Exception error)
      {
        return BuildErrorResponse("Writing data catalog states entry failed", error);
      }
    }

    [HttpPost]
    [Route("previewItem")]
    public async Task<IActionResult> PreviewItemAsync([FromBody] CatalogEntityDto entityTemplate, CancellationToken token)
    {
      // Preview is authorized as a create, since it evaluates a would-be state entity from a
      // template.
      var space = _currentContext.Space;

      var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext
        , new CatalogItemResource(space, CatalogItemHelper.GetCatalogEntityKind(CatalogEntityType.State))
        , CatalogItemOperations.CatalogItemCreate, CancellationToken.None);

      if (!authorizationResult.Succeeded)
      {
        return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");
      }
      try
      {
        // The template DTO becomes a catalog entity and is passed to the preview. The computed
        // state result is returned rather than a stored entity.
        var catalogEntity = CatalogDtoBuilder.FromDto(entityTemplate);

        var result = await this._stateService.PreviewStateEntity(space, catalogEntity, token);

        return Ok(CatalogDtoBuilder.ToComputedStateDto(result));
      }
      catch (ConstraintException constraintException)
      {
        return BuildCreateStateErrorResponse("DisplayName", constraintException);
      }
      catch (Exception error)
      {
        return BuildErrorResponse("Previewing data catalog states entry failed", error);
      }
    }

    [HttpPut]
    [Route("item/{id:guid}")]
    public async Task<IActionResult> UpdateItemAsync(Guid id, [FromBody] UpdateStatesDto dto, CancellationToken token)
    {
      var space = _currentContext.Space;

      var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext
        , new CatalogItemResource(space, CatalogItemHelper.GetCatalogEntityKind(CatalogEntityType.State))
        , CatalogItemOperations.CatalogItemUpdate, CancellationToken.None);

      if (!authorizationResult.Succeeded)
      {
        return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");
      }
      try
      {
        // TryValidateModel records failures in ModelState, and the IsValid check that follows
        // decides whether to reject. Both run after authorization and inside the try block.
        TryValidateModel(dto);
        if (!this.ModelState.IsValid)
          return ErrorResponseBuilder.BadArguments(ModelState);

        var request = StatesDtoBuilder.ToUpdateStateRequest(id, dto
          , IdentityHelper.GetUserName(this.User.Identity, this.HttpContext.Connection.RemoteIpAddress)
          , _currentContext.InitiatorContext);

        var result = await this._stateService.UpdateStateEntity(space, request, token);

        return Ok(CatalogDtoBuilder.ToDto(result));
      }
      catch (ConstraintException constraintException)
      {
        return BuildCreateStateErrorResponse("DisplayName", constraintException);
      }
      catch (Exception error)
      {
        return BuildErrorResponse("Writing data catalog states entry failed", error);
      }
    }

    [HttpPatch]
    [Route("item/{id:guid}")]
    public async Task<IActionResult> PatchItemAsync(Guid id, [FromBody] JsonPatchDocument<UpdateStatesDto> patchDoc, CancellationToken token)
    {
      var space = _currentContext.Space;

      var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext
        , new CatalogItemResource(space, CatalogItemHelper.GetCatalogEntityKind(CatalogEntityType.State))
        , CatalogItemOperations.CatalogItemUpdate, CancellationToken.None);

      if (!authorizationResult.Succeeded)
      {
        return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");
      }
      try
      {
        // Patching needs the current entity first, because the patch operates on a DTO built from
        // the stored item rather than on the request body.
        var item = await this._catalogService.GetItem(space, id, CatalogRetrievalOptions.None, token);
        // The id may belong to a catalog entity of another type, so anything that is not a State
        // is rejected as a bad Id argument before any patch is applied.
        if (item.Type != CatalogEntityType.State)
        {
          this.ModelState.AddModelError("Id", "Entity is not a state");
          return ErrorResponseBuilder.BadArguments(ModelState);
        }

        var dto = StatesDtoBuilder.ToUpdateStateDto(item);
        // ApplyTo writes patch errors, such as an invalid path, into ModelState instead of
        // throwing. Validation then adds its own errors, so the single IsValid check below catches
        // both.
        patchDoc.ApplyTo(dto, ModelState);

        TryValidateModel(dto);
        if (!this.ModelState.IsValid)
          return ErrorResponseBuilder.BadArguments(ModelState);

        // The patch request receives both the original item and the patched DTO.
        var request = StatesDtoBuilder.ToPatchStateRequest(item, dto
          , IdentityHelper.GetUserName(this.User.Identity, this.HttpContext.Connection.RemoteIpAddress)
          , _currentContext.InitiatorContext);

        var result = await this._stateService.PatchStateEntity(space, request, token);

        return Ok(CatalogDtoBuilder.ToDto(result));
      }
      catch (ConstraintException constraintException)
      {
        return BuildCreateStateErrorResponse("DisplayName", constraintException);
      }
      catch (Exception error)
      {
        return BuildErrorResponse("Writing data catalog states entry failed", error);
      }
    }

    [HttpGet]
    [Route("item/{id:guid}/value")]
    public async Task<IActionResult> GetStateValueAsync(Guid id, CancellationToken token)
    {
      var space = _currentContext.Space;

      // Reading a state's value requires the execute operation, the same permission as setting it,
      // not a read or list operation.
      var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext
        , new CatalogItemResource(space, CatalogItemHelper.GetCatalogEntityKind(CatalogEntityType.State))
        , CatalogItemOperations.CatalogItemExecute, CancellationToken.None);

      if (!authorizationResult.Succeeded)
      {
        return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");
      }
      try
      {
        var result = await this._stateService.GetStateValue(space, id, token);

        return Ok(CatalogDtoBuilder.ToComputedStateDto(result));
      }
      catch (Exception error)
      {
        return BuildErrorResponse("Reading state value failed", error);
      }
    }

    [HttpPut]
    [Route("value")]
    public async Task<IActionResult> SetStateValueAsync([FromBody] SetStateValueDto valueDto, CancellationToken token)
    {
      var space = _currentContext.Space;

      var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext
        , new CatalogItemResource(space, CatalogItemHelper.GetCatalogEntityKind(CatalogEntityType.State))
        , CatalogItemOperations.CatalogItemExecute, CancellationToken.None);

      if (!authorizationResult.Succeeded)
      {
        return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");
      }
      try
      {
        // The target state comes from ItemId in the body, not the route. The initiator context is
        // passed along with the new value.
        var result = await this._stateService.SetStateValue(space, valueDto.ItemId, valueDto.Value, _currentContext.InitiatorContext, token);

        return Ok(CatalogDtoBuilder.ToComputedStateDto(result));
      }
      catch (Exception error)
      {
        return BuildErrorResponse("Writing state value failed", error);
      }
    }

    [HttpGet]
    [Route("meanings")]
    public async Task<IActionResult> GetStateMeaningsAsync(CancellationToken token)
    {
      var space = _currentContext.Space;

      // Meanings are listed under a space-level catalog list permission rather than the per-item
      // State resource used by the other actions.
      var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), CatalogOperations.CatalogItemsList, CancellationToken.None);
      if (!authorizationResult.Succeeded)
      {
        return AuthorizationChallengeResponse(_currentContext, authorizationResult, "Catalog is disabled or permissions are insufficient");
      }
      try
      {
        var result = await this._stateService.GetMeanings(space, token);

        return Ok(StatesDtoBuilder.ToStateMeaningsListDto(result));
      }
      catch (Exception error)
      {
        return BuildErrorResponse("Reading state meanings failed", error);
      }
    }

    protected override IActionResult AuthorizationChallengeResponse(ICurrentContext currentContext
      , AuthorizationResult authorizationResult, string defaultForbiddenMessage)
    {
      // Only an explicit false triggers this branch. If SpaceFeatures or DataCatalog is null, the
      // comparison is not true and the base challenge applies.
      if (currentContext.Space.SpaceFeatures?.DataCatalog?.IsEnabled == false)
      {
        // A disabled catalog answers Forbidden with a fixed message, ignoring both the
        // authorization result and the caller's message.
        return ErrorResponseBuilder.Forbidden("Catalog is disabled.");
      }
      return base.AuthorizationChallengeResponse(currentContext, authorizationResult, defaultForbiddenMessage);
    }

    internal IActionResult BuildErrorResponse(string preamble,  Exception error)
    {
      // The message is composed as in the shared memory controller, a preamble plus ". " plus the
      // exception message, but returned as a metrics error.
      return ErrorResponseBuilder.MetricsError(string.IsNullOrEmpty(preamble) ? error.Message : preamble + ". " + error.Message);
    }

    IActionResult BuildCreateStateErrorResponse(string fieldName, ConstraintException constraintException)
    {
      // Produces a bad-arguments response with one field error of type
      // ConflictWithExistingResource, carrying the exception message.
      return ErrorResponseBuilder.BadArguments(new FieldError(fieldName, constraintException.Message, FieldErrorType.ConflictWithExistingResource));
    }
  }
}
