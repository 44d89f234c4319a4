/*
 * Serves per-space shared memory over HTTP: write a value, delete a key, read one key, read a set
 * of keys, list keys by prefix with paging, and add to a numeric value. Each action takes the
 * space from the current request context and checks a space-level permission. Writes and
 * increments need ConfigureBaseSettings, deletes need DeleteConnector, and reads and listings need
 * ListConnectors. The action then calls the shared memory shim with the space name and maps the
 * result through SharedMemoryDtoBuilder. Shim failures become a shared memory error whose text is
 * a fixed preamble followed by the exception message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.MutableStateProvider;
using Morph.Server.Dto.SharedMemory;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
  /// <summary>
  /// The actions do not read the spaceid route value themselves; they use the space already
  /// resolved in _currentContext.
  /// </summary>
  [Route("api/v1/space/{spaceid}/sharedmemory")]
  public class SpaceSharedMemoryApiController : FeatureBaseApiController
  {
    readonly IAuthorizationService              _authorizationService;
    readonly ICurrentContext                    _currentContext;
    /// <summary>
    /// Every call to this shim passes space.Name first, so stored values are separated by space
    /// name.
    /// </summary>
    readonly ISharedMemoryShim                  _sharedMemoryService;
    readonly IEventBusPipe<SpaceSharedMemoryApiController> _eventBusPipe;

    public SpaceSharedMemoryApiController(IAuthorizationService authorizationService, ICurrentContext currentContext, IEventBusPipe<SpaceSharedMemoryApiController> eventBusPipe
      , ISharedMemoryShim sharedMemoryService)
    {
      this._authorizationService          = authorizationService;
      this._currentContext                = currentContext;
      this._eventBusPipe                  = eventBusPipe;
      this._sharedMemoryService           = sharedMemoryService;
    }

    [HttpPut("item")]
    public async Task<IActionResult> RememberAsync([FromBody] SetSharedMemoryValueDto valueDto, CancellationToken token)
    {
      // Validation runs before authorization, so a malformed body gets a bad-arguments response
      // even from a caller who lacks permission.
      if (!TryValidateModel(valueDto))
        return ErrorResponseBuilder.BadArguments(ModelState);

      var space = _currentContext.Space;

      var authorizationResult = await _authorizationService
        .AuthorizeAsync(_currentContext.InitiatorContext,
          new SpaceResource(space),
          SpaceSharedConnectorsCrudOperations.ConfigureBaseSettings, token);

      if (!authorizationResult.Succeeded)
        return Challenge(_currentContext, "Setting shared memory for current space is forbidden.");

      var request = SharedMemoryDtoBuilder.ToSetRequest(valueDto);
      try
      {
        // The stored value returned by the shim is converted back to a DTO and echoed to the
        // caller.
        var value = await _sharedMemoryService.Remember(space.Name, request, token);
        return Ok(SharedMemoryDtoBuilder.ToValueDto(value));
      }
      catch(Exception error)
      {
        return BuildErrorResponse("Writing shared memory value failed", error);
      }
    }

    [HttpDelete("item")]
    public async Task<IActionResult> ForgetAsync([FromQuery,Required] string key, CancellationToken token)
    {
      var space = _currentContext.Space;

      var authorizationResult = await _authorizationService
        .AuthorizeAsync(_currentContext.InitiatorContext,
          new SpaceResource(space),
          SpaceSharedConnectorsCrudOperations.DeleteConnector, token);

      if (!authorizationResult.Succeeded)
        return Challenge(_currentContext, "Deleting a shared memory value for current space is forbidden.");

      try
      {
        // The shim returns the deleted count as a long, and it is narrowed to int for the response
        // DTO.
        long result = await _sharedMemoryService.Forget(space.Name, key, false, token);
        
        return Ok(new DeleteSharedMemoryResponseDto { DeletedCount = (int)result });
      }
      catch (Exception error)
      {
        return BuildErrorResponse("Deleting shared memory value failed", error);
      }
    }

    [HttpGet("item")]
    public async Task<IActionResult> RecallAsync([FromQuery,Required] string key, CancellationToken token)
    {
      var space = _currentContext.Space;

      var authorizationResult = await _authorizationService
        .AuthorizeAsync(_currentContext.InitiatorContext,
          new SpaceResource(space),
          SpaceSharedConnectorsCrudOperations.ListConnectors, token);

      if (!authorizationResult.Succeeded)
        return Challenge(_currentContext, "Reading shared memory for current space is forbidden.");

      try
      {
        // MissingKeyException is caught before the general Exception handler, so an absent key
        // gets the dedicated key-missing response instead of the generic shared memory error.
        var result = await _sharedMemoryService.Recall(space.Name, key, true, token);

        return Ok(SharedMemoryDtoBuilder.ToValueDto(result));
      }
      catch (MissingKeyException)
      {
        return ErrorResponseBuilder.SharedMemoryKeyMissingError("Key not found");
      }
      catch (Exception error)
      {
        return BuildErrorResponse("Reading shared memory value failed", error);
      }
    }

    [HttpPost("items")]
    public async Task<IActionResult> RecallListAsync([FromBody,Required] SharedMemoryRecallListRequestDto request, CancellationToken token)
    {
      var space = _currentContext.Space;

      var authorizationResult = await _authorizationService
        .AuthorizeAsync(_currentContext.InitiatorContext,
          new SpaceResource(space),
          SpaceSharedConnectorsCrudOperations.ListConnectors, token);

      if (!authorizationResult.Succeeded)
        return Challenge(_currentContext, "Reading shared memory for current space is forbidden.");

      try
      {
        // The DTO's KeyNotFoundOption is translated into the shim's option. The response's
        // more-items flag is passed as false because this call does no paging.
        var result = await _sharedMemoryService.RecallList(space.Name, request.Keys, SharedMemoryDtoBuilder.ToKeyNotFoundOption(request.KeyNotFoundOption), token);

        return Ok(SharedMemoryDtoBuilder.ToListResponseDto(result, false));
      }
      catch (MissingKeyException)
      {
        return ErrorResponseBuilder.SharedMemoryKeyMissingError("Key not found");
      }
      catch (Exception error)
      {
        return BuildErrorResponse("Reading shared memory value failed", error);
      }
    }

    [HttpGet("list")]
    public async Task<IActionResult> ListAsync([FromQuery] string startsWith="", [FromQuery] int offset=0, [FromQuery, Range(1,100)] int limit=100, CancellationToken token=default(CancellationToken))
    {
      var space = _currentContext.Space;

      var authorizationResult = await _authorizationService
        .AuthorizeAsync(_currentContext.InitiatorContext,
          new SpaceResource(space),
          SpaceSharedConnectorsCrudOperations.ListConnectors, token);

      if (!authorizationResult.Succeeded)
        return Challenge(_currentContext, "Reading shared memory for current space is forbidden.");

      try
      {
        // One extra item beyond limit is requested to detect whether more exist without a separate
        // count. A null startsWith is passed as an empty string.
        var result = await _sharedMemoryService.List(space.Name, startsWith ?? string.Empty, token, offset, limit+1);

        // For example, with limit=10 and 11 items returned, the first 10 are sent with the
        // more-items flag true. With 7 items returned, all 7 are sent with the flag false.
        return Ok(SharedMemoryDtoBuilder.ToListResponseDto(result.Take(limit).ToList(), result.Count > limit));
      }
      catch (MissingKeyException)
      {
        return ErrorResponseBuilder.SharedMemoryKeyMissingError("Key not found");
      }
      catch (Exception error)
      {
        return BuildErrorResponse("Listing shared memory values failed", error);
      }
    }

    [HttpPut("number/increment")]
    public async Task<IActionResult> IncrementAsync([FromBody] IncrementSharedMemoryValueDto valueDto, CancellationToken token)
    {
      if (!TryValidateModel(valueDto))
        return ErrorResponseBuilder.BadArguments(ModelState);

      var space = _currentContext.Space;

      var authorizationResult = await _authorizationService
        .AuthorizeAsync(_currentContext.InitiatorContext,
          new SpaceResource(space),
          SpaceSharedConnectorsCrudOperations.ConfigureBaseSettings, token);

      if (!authorizationResult.Succeeded)
        return Challenge(_currentContext, "Setting shared memory for current space is forbidden.");

      try
      {
        // The DTO conversion is inside the try block, so a failure to convert it also becomes a
        // shared memory error rather than an unhandled exception.
        var (number, behavior) = SharedMemoryDtoBuilder.ToCellAndBehavior(valueDto);
        // The shim returns the resulting number after the increment, and that number is what the
        // response carries.
        var value = await _sharedMemoryService.Increment(space.Name, valueDto.Key, number, behavior, token);
        return Ok(SharedMemoryDtoBuilder.ToNumberValueDto(value));
      }
      catch (Exception error)
      {
        return BuildErrorResponse("Adding to a shared memory value failed", error);
      }
    }

    internal IActionResult BuildErrorResponse(string preamble, Exception error)
    {
      // With an empty preamble only the exception message is used. Otherwise the two are joined,
      // for example "Writing shared memory value failed. " followed by the error text.
      return ErrorResponseBuilder.SharedMemoryError(string.IsNullOrEmpty(preamble) ? error.Message : preamble + ". " + error.Message);
    }
  }

}
