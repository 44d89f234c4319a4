/*
 * Streams computation results and server dataset files back to the browser, converted to a
 * requested output format. Both actions authorize CatalogItemsList on the current space, load an
 * IResultContainer, wrap it in a ComputationResultConverter, and return the converted stream as an
 * octet-stream download. The download carries a conformed file name and optional Content-Length
 * and ETag headers. The container and the converter are registered for disposal on the response,
 * because the returned stream is read after the action ends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services;
using static Morph.Server.BusinessLogic.Services.ComputationResultConverter;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Services;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace Morph.Server.WebConsole.Controllers;

[ServiceFilter(typeof(RequireSpaceContextAttribute))]
[ResponseCache(NoStore = true, Location = ResponseCacheLocation.None)]
public class ResultsController : WebController
{
    /// <summary>
    /// This logger receives the failure logs of both actions.
    /// </summary>
    private readonly IEventBusPipe<ResultsController> _serviceEventHelper;
    private readonly ICurrentContext _currentContext;
    private readonly IResultManagerService _resultManagerService;
    private readonly IComputingAgentResolvingService _computingAgentResolvingService;
    private readonly IAuthorizationService _authorizationService;
    private readonly IEventBusPipe<FilesController> _eventBusPipe;
    private readonly IServerFileRetrieverService _serverFileRetrieverService;

    public ResultsController(IEventBusPipe<ResultsController> serviceEventHelper,
        ICurrentContext currentContext,
        IResultManagerService resultManagerService,
        IComputingAgentResolvingService computingAgentResolvingService,
        IAuthorizationService authorizationService,
        IEventBusPipe<FilesController> eventBusPipe,
        IServerFileRetrieverService serverFileRetrieverService)
    {
        _serviceEventHelper = serviceEventHelper;
        _currentContext = currentContext;
        _resultManagerService = resultManagerService;
        _computingAgentResolvingService = computingAgentResolvingService;
        _authorizationService = authorizationService;
        _eventBusPipe = eventBusPipe;
        _serverFileRetrieverService = serverFileRetrieverService;
    }

    [ServiceFilter(typeof(ForbidNoLicenseAttribute))]
    [ResponseCache(NoStore = true, Location = ResponseCacheLocation.None)]
    public async Task<IActionResult> GetResult([Required(AllowEmptyStrings = false)] string id, string format, CancellationToken token)
    {
        // Reading a result requires the right to list catalog items in the current space; a
        // failure goes through WebController's Challenge.
        var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
            new SpaceResource(_currentContext.Space),
            CatalogOperations.CatalogItemsList,
            token);
        if (!authorizationResult.Succeeded)
            return Challenge();

        try
        {
            // A missing, blank or unrecognised format falls back to OutputFormat.AsIs (the result as it is); parsing
            // ignores case.
            OutputFormat outputFormat = string.IsNullOrWhiteSpace(format) || !Enum.TryParse(format, true, out OutputFormat enumResult) ? OutputFormat.AsIs : enumResult;

            var result = await _resultManagerService.GetResult(_currentContext.InitiatorContext, id, _currentContext.Space.NameNormalized, token);
            // Both disposables are registered before the IsNotFound check, so they are released on
            // the 404 path too.
            Response.RegisterForDispose(result);

            var converter = new Morph.Server.BusinessLogic.Services.ComputationResultConverter(result, outputFormat);
            Response.RegisterForDispose(converter);

            if (result.IsNotFound)
                return NotFound();

            Stream stream = await converter.ConvertGetResultStream(token);

            // A result with no default name is downloaded as "Untitled", passed through the
            // converter's filename conforming.
            var actionResult = File(stream, "application/octet-stream", converter.ConformOutputFilename(result.DefaultFileName ?? "Untitled"));
            // The estimate is assigned even if it is null; a null leaves the response without
            // Content-Length.
            Response.ContentLength = result.EstimatedSize;
            // ETag is sent only when the result has a non-blank value.
            if (!string.IsNullOrWhiteSpace(result.Etag))
                Response.Headers.ETag = result.Etag;
            return actionResult;
        }
        catch (CryptographicException ex)
        {
            _serviceEventHelper.LogException(ex, "Get computation result '" + id + "' failed");
            return Content("Cryptographic error occurred: " + ex.Message);
        }
        catch (Exception ex)
        {
            _serviceEventHelper.LogException(ex, "Get computation result '" + id + "' failed");
            return Content("Error occurred");
        }
    }

    /// <summary>
    /// The POST variant takes a JSON-free form model. Authorization is checked before the model is
    /// validated, so an unauthorized caller never sees validation errors.
    /// </summary>
    [ServiceFilter(typeof(ForbidNoLicenseAttribute))]
    [ResponseCache(NoStore = true, Location = ResponseCacheLocation.None)]
    [HttpPost]
    [Route("space/{spaceid}/results/converted")]
    public async Task<IActionResult> ConsumeResult(GetResultRequest request, CancellationToken token)
    {
        var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
            new SpaceResource(_currentContext.Space),
            CatalogOperations.CatalogItemsList,
            token);
        var space = _currentContext.Space;

        if (!authorizationResult.Succeeded)
            return Challenge();

        // TryValidateModel runs GetResultRequest.Validate, so a request with neither identifier
        // returns 400 with the model state.
        TryValidateModel(request);
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }

        try
        {
            IResultContainer resultContainer = null;
            // ComputationResultId wins: when both values are given, DsetFilePath is ignored.
            if (!string.IsNullOrWhiteSpace(request.ComputationResultId))
            {
                resultContainer = await _resultManagerService.GetResult(_currentContext.InitiatorContext, request.ComputationResultId, _currentContext.Space.NameNormalized, token);
                Response.RegisterForDispose(resultContainer);
            } else if (request.DsetFilePath != null)
            {
                // The server file is fetched first, and then turned into a result container. A
                // null container is not registered for disposal.
                resultContainer = await (await _serverFileRetrieverService.GetServerFile(_currentContext.InitiatorContext, space, request.DsetFilePath)).ToResultContainer(token);
                if (resultContainer != null)
                    Response.RegisterForDispose(resultContainer);
            }

            // A null container, or one marked not found, gives 404.
            if (resultContainer == null || resultContainer.IsNotFound)
                return NotFound();

            // FilterBase64 is passed through to the converter unchanged; a missing format falls
            // back to OutputFormat.AsIs.
            var converter = new Morph.Server.BusinessLogic.Services.ComputationResultConverter(resultContainer, request.Format ?? OutputFormat.AsIs, request.FilterBase64);
            Response.RegisterForDispose(converter);

            Stream stream = await converter.ConvertGetResultStream(token);

            var actionResult = File(stream, "application/octet-stream", converter.ConformOutputFilename(resultContainer.DefaultFileName ?? "Untitled"));
            // Unlike GetResult, Content-Length is set only when an estimate exists.
            if (resultContainer.EstimatedSize.HasValue)
                Response.ContentLength = resultContainer.EstimatedSize;
            if (!string.IsNullOrWhiteSpace(resultContainer.Etag))
                Response.Headers.ETag = resultContainer.Etag;
            return actionResult;
        }
        catch (CryptographicException ex)
        {
            _serviceEventHelper.LogException(ex, "Get converted result failed");
            return Content("Cryptographic error occurred: " + ex.Message);
        }
        catch (Exception ex)
        {
            _serviceEventHelper.LogException(ex, "Get converted result failed");
            return Content("Error occurred");
        }
    }

    /// <summary>
    /// Form model for ConsumeResult. Format is nullable, so a missing value can fall back to AsIs.
    /// </summary>
    public class GetResultRequest : IValidatableObject
    {
        public string ComputationResultId { get; set; }
        public string DsetFilePath { get; set; }

        public OutputFormat? Format { get; set; }

        public string FilterBase64 { get; set; }

        /// <summary>
        /// Yields one error when both ids are null or whitespace. For example, ComputationResultId
        /// "" with DsetFilePath null fails, while DsetFilePath "a.dset" alone passes.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (string.IsNullOrWhiteSpace(ComputationResultId) && string.IsNullOrWhiteSpace(DsetFilePath))
            {
                yield return new ValidationResult("Either ComputationResultId or DsetFilePath must be specified");
            }
        }
    }
}
