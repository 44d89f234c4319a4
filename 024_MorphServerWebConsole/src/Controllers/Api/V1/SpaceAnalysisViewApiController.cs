/*
 * Exposes HTTP endpoints under a space route that read and save an analysis view keyed by a
 * provenance. Each action turns its input into a provenance through AnalysisViewDtoBuilder and
 * passes it, with the current space and initiator context, to the analysis view service. The
 * service result is mapped back to a DTO. Authorization failures become a challenge, and every
 * other exception goes through BuildErrorResponse, which picks the response kind from the
 * exception type.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Services.AnalysisViews;
using Morph.Server.Dto.V1.AnalysisView;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1;

/// <summary>
/// Contains api endpoints for analysis views.
/// </summary>
[Route("api/v1/space/{spaceid}/analysis-view")]
public class SpaceAnalysisViewApiController : FeatureBaseApiController
{
    private readonly ICurrentContext _currentContext;
    private readonly IAnalysisViewService _analysisViewService;

    public SpaceAnalysisViewApiController(ICurrentContext currentContext, IAnalysisViewService analysisViewService)
    {
        _currentContext = currentContext;
        _analysisViewService = analysisViewService;
    }

    /// <summary>
    /// Returns the saved analysis view for a provenance lookup. Lookup parameters are query parameters, not URL segments.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(AnalysisViewDto), 200)]
    public async Task<IActionResult> Get(CancellationToken token, [FromQuery] Guid? catalogItemId = null,
        [FromQuery] Guid? queryId = null, [FromQuery] string? sourceResultId = null)
    {
        try
        {
            // Only the three query values reach the builder; the space comes from the current
            // context, not from a method parameter.
            var provenance = AnalysisViewDtoBuilder.ToProvenance(catalogItemId, queryId, sourceResultId);
            var result = await _analysisViewService.Get(_currentContext.Space, provenance,
                _currentContext.InitiatorContext, token);
            return Ok(AnalysisViewDtoBuilder.ToDto(result));
        }
        catch (OperationNotAuthorizedException ex)
        {
            // This handler sits ahead of the general catch so that authorization failures yield a
            // challenge instead of an error body.
            return Challenge(_currentContext, ex.Message);
        }
        catch (Exception ex)
        {
            return BuildErrorResponse("Reading the analysis view failed", ex);
        }
    }

    /// <summary>
    /// Saves the analysis view layout for the given provenance.
    /// </summary>
    [HttpPut]
    [ProducesResponseType(typeof(AnalysisViewDto), 200)]
    public async Task<IActionResult> Save([FromBody] AnalysisViewSaveRequestDto? request, CancellationToken token)
    {
        try
        {
            // A null body raises a validation error, which the general catch turns into a
            // bad-arguments response through BuildErrorResponse.
            if (request is null)
                throw new Morph.Server.FSLogic.Models.Exceptions.DataValidationError("request", "A request body is required.");

            var provenance = AnalysisViewDtoBuilder.ToProvenance(request.Provenance);
            var layout = AnalysisViewDtoBuilder.ToLayout(request.Layout);
            var result = await _analysisViewService.Save(_currentContext.Space, provenance, layout,
                _currentContext.InitiatorContext, token);
            return Ok(AnalysisViewDtoBuilder.ToDto(result));
        }
        catch (OperationNotAuthorizedException ex)
        {
            return Challenge(_currentContext, ex.Message);
        }
        catch (Exception ex)
        {
            return BuildErrorResponse("Saving the analysis view failed", ex);
        }
    }

    private static ObjectResult BuildErrorResponse(string preamble, Exception error)
    {
        // Validation errors map to bad arguments carrying their field errors, and a missing key
        // maps to not found. Anything else becomes a general error whose text joins the preamble
        // and the message, for example "Saving the analysis view failed. " followed by the
        // exception message. An empty preamble leaves the message alone.
        return error switch
        {
            Morph.Server.FSLogic.Models.Exceptions.DataValidationError dve =>
                ErrorResponseBuilder.BadArguments(dve.ValidationErrors),
            KeyNotFoundException knf => ErrorResponseBuilder.NotFound(knf.Message),
            _ => ErrorResponseBuilder.GeneralError(string.IsNullOrEmpty(preamble)
                ? error.Message
                : preamble + ". " + error.Message)
        };
    }
}
