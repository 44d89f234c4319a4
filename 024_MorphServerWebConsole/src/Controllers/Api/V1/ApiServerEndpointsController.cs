/*
 * Exposes REST operations to list, read, create, replace, partially patch and delete custom API
 * server endpoints within a space. Every action first checks configuration authorization through
 * the base class. Most actions also look up the API server module with GetModule and answer
 * ApiServerNotConfigured when it is absent. Writes go through IApiServerEndpointManagementService
 * with the initiator context and space, and update and delete requests also carry the document
 * version match condition. Validation problems are gathered in ModelState and returned as bad
 * arguments before any service call, while results are shaped by ICustomApiEndpointDtoBuilder and
 * single-item replies carry a document-version ETag.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.JsonPatch.Operations;
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.CustomApiServer;
using Morph.Server.Dto;
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels;
using Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Validators;

namespace Morph.Server.WebConsole.Controllers.Api.V1;

/// <summary>
/// API endpoints controller
/// </summary>
[Route("api/v1/space/{spaceid}/api-server/endpoints")]
[TrackRecentSection(BusinessLogic.Services.UsageTracker.TrackedFeature.ApiServerEndpointsConfiguration)]
public class ApiServerEndpointsController : ApiServerControllerBase
{
    /// <summary>
    /// Performs the create, update and delete operations; the endpoint state it returns is what the
    /// DTO builder turns into response bodies.
    /// </summary>
    private readonly IApiServerEndpointManagementService apiServerEndpointManagementService;
    /// <summary>
    /// Turns the module plus one endpoint, or a sequence of them, into response DTOs; every action
    /// that returns a body goes through it.
    /// </summary>
    private readonly Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer.ICustomApiEndpointDtoBuilder customApiEndpointDtoBuilder;

    /// <summary>
    /// Initializes a new instance of the <see cref="ApiServerEndpointsController"/> class.
    /// </summary>
    /// <param name="apiServerEndpointManagementService">API endpoint management service</param>
    /// <param name="customApiEndpointDtoBuilder">API endpoint DTO builder</param>
    public ApiServerEndpointsController(
        IApiServerEndpointManagementService apiServerEndpointManagementService,
        Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer.ICustomApiEndpointDtoBuilder customApiEndpointDtoBuilder)
    {
        this.apiServerEndpointManagementService = apiServerEndpointManagementService;
        this.customApiEndpointDtoBuilder = customApiEndpointDtoBuilder;
    }

    /// <summary>
    /// Patch API endpoint by given id (only partially)
    /// </summary>
    /// <response code="200">API endpoint information</response>
    /// <response code="400">Bad arguments</response>
    /// <response code="404">Not found</response>
    /// <response code="403">Forbidden</response>
    [HttpPatch("{id}")]
    public async Task<IActionResult> Patch(
        string id,
        [FromBody] JsonPatchDocument<ApiServerEndpointConfigurationUpdateRequestDto> patch,
        CancellationToken cancellationToken)
    {
        // Authorization runs before the module or endpoint is read, so a caller without
        // configuration rights gets a challenge and no lookup happens.
        if (await AuthorizeConfigurationAsync(cancellationToken) is false)
        {
            return Challenge(CurrentContext);
        }

        // The module is needed before the patch is applied, because the patch works on the
        // endpoint's stored state and the validator needs the module's environment.
        var moduleOption = GetModule();
        if (moduleOption.IsNone())
        {
            return ApiServerNotConfigured();
        }

        // Check if only one operation replace operation on enabled property is present in patch
        // in such case no more validation / parsing is required - just direct modification of endpoint toggle
        bool patchOnlyEnabledToggle = (patch.Operations.Exists(x => x.OperationType == OperationType.Replace && x.path.Equals("/enabled", StringComparison.InvariantCultureIgnoreCase)) && patch.Operations.Count == 1);

        // An unknown id yields 404 before anything is applied. The patchOnlyEnabledToggle flag
        // above is true only for a single case-insensitive replace on /enabled. For example, [{op:
        // replace, path: "/Enabled"}] gives true, but adding a second operation gives false.
        var existingEndpointOption = moduleOption.Value.Endpoints.TryGetEndpointOption(ApiEndpointId.FromString(id));
        if (existingEndpointOption.IsNone())
        {
            return ErrorResponseBuilder.NotFound("Endpoint not found");
        }

        // Rebuilds a full update DTO from the stored configuration, plus the custom route when the
        // endpoint state has a model. Fields the patch does not touch keep their stored values, so
        // the partial patch becomes a complete update request.
        var existingModelDto = ApiServerEndpointConfigurationDtoBuilder.AsUpdateRequestDto(
            existingEndpointOption.Value.Configuration,
            existingEndpointOption.Value.EndpointState.EndpointModelOption().OptionMap(x => x.CustomEndpointRoute));

        // ApplyTo writes operation errors into ModelState instead of throwing, so they are
        // reported together with the validator's findings below.
        patch.ApplyTo(existingModelDto, ModelState);

        // The validator sees the merged DTO, the raw patch operations and the module environment,
        // and adds its errors to this controller's ModelState.
        var validator = new ApiServerEndpointConfigurationPatchRequestValidator(this);
        validator.Validate(moduleOption.Value.Environment, existingModelDto, patch);

        // This single check covers both the patch-application errors and the validation errors.
        if (ModelState.IsValid is false)
        {
            return ErrorResponseBuilder.BadArguments(ModelState);
        }

        // Sends the merged values as a full update. Route update protections are turned off only
        // when the request was a lone enabled toggle; any other patch keeps them on.
        var result = await apiServerEndpointManagementService.UpdateEndpointAsync(CurrentContext.InitiatorContext, CurrentContext.Space,
            new UpdateEndpointRequest(endpointId: existingEndpointOption.Value.EndpointId,
                endpointName: existingModelDto.EndpointName,
                endpointPath: existingModelDto.UrlPath,
                handler: CustomEndpointHandlerDtoBuilder.ToModel(existingModelDto.Handler),
                toggle: existingModelDto.Enabled ? CustomApiEndpointToggle.Enabled : CustomApiEndpointToggle.Disabled,
                documentVersionMatchCondition: GetDocumentVersionMatchCondition(),
                targetRouteUpdateProtectionsDisabled: patchOnlyEnabledToggle));

        // Checks that the module still exists after the update, but the DTO below is built from
        // the module captured before the update call.
        if (GetModule().IsNone())
        {
            return ApiServerNotConfigured();
        }
        var resultDto = customApiEndpointDtoBuilder.ToDto(moduleOption.Value, result);
        // The ETag comes from the updated configuration, so the client can send the new version
        // with its next write.
        return OkWithDocumentVersionETag(resultDto, result.Configuration);
    }


    /// <summary>
    /// Update API endpoint information  for given API endpoint
    /// </summary>
    /// <response code="200">API endpoint information</response>
    /// <response code="400">Bad arguments</response>
    /// <response code="404">Not found</response>
    /// <response code="403">Forbidden</response>
    [HttpPut("{id}")]
    public async Task<IActionResult> Update(string id, [FromBody] ApiServerEndpointConfigurationUpdateRequestDto dto, CancellationToken cancellationToken)
    {
        if (await AuthorizeConfigurationAsync(cancellationToken) is false)
        {
            return Challenge(CurrentContext);
        }

        // A full replace is validated without the module environment, and before the module is
        // looked up.
        var validator = new ApiServerEndpointConfigurationUpdateRequestValidator(this);
        validator.Validate(dto);

        if (ModelState.IsValid is false)
        {
            return ErrorResponseBuilder.BadArguments(ModelState);
        }

        // No existence lookup happens here; the parsed id goes straight into the update request.
        var endpointId = ApiEndpointId.FromString(id);
        var result = await apiServerEndpointManagementService.UpdateEndpointAsync(CurrentContext.InitiatorContext, CurrentContext.Space,
            new UpdateEndpointRequest(endpointId: endpointId,
                endpointName: dto.EndpointName,
                endpointPath: dto.UrlPath,
                handler: Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer.CustomEndpointHandlerDtoBuilder.ToModel(dto.Handler),
                toggle: dto.Enabled ? CustomApiEndpointToggle.Enabled : CustomApiEndpointToggle.Disabled,
                documentVersionMatchCondition: GetDocumentVersionMatchCondition(),
                targetRouteUpdateProtectionsDisabled: false));

        // The module is read only after the update, and only to build the response DTO.
        var moduleOption = GetModule();
        if (moduleOption.IsNone())
        {
            return ApiServerNotConfigured();
        }
        var resultDto = customApiEndpointDtoBuilder.ToDto(moduleOption.Value, result);
        return OkWithDocumentVersionETag(resultDto, result.Configuration);
    }

    /// <summary>
    /// Get API endpoint information by given API endpoint id
    /// </summary>
    /// <response code="200">API endpoint information</response>
    /// <response code="400">Bad arguments</response>
    /// <response code="404">Not found</response>
    /// <response code="403">Forbidden</response>
    [HttpGet("{id}")]
    [AllowNoLicenceAccess]
    public async Task<IActionResult> Get(string id, CancellationToken cancellationToken)
    {
        // Licence checks are waived for this read-only action, but configuration authorization
        // still applies.
        if (await AuthorizeConfigurationAsync(cancellationToken) is false)
        {
            return Challenge(CurrentContext);
        }

        var moduleOption = GetModule();
        if (moduleOption.IsNone())
        {
            return ApiServerNotConfigured();
        }

        // Unlike Update, reads check existence directly against the module's endpoint collection.
        var findResult = moduleOption.Value.Endpoints.TryGetEndpointOption(ApiEndpointId.FromString(id));
        if (findResult.IsNone())
        {
            return ErrorResponseBuilder.NotFound("Endpoint not found");
        }
        var result = customApiEndpointDtoBuilder.ToDto(moduleOption.Value, findResult.Value);
        // The ETag is taken from the endpoint's current configuration, which gives clients a
        // version to send back on later updates or deletes.
        return OkWithDocumentVersionETag(result, findResult.Value.Configuration);
    }

    /// <summary>
    /// Get API endpoints list
    /// </summary>
    /// <response code="200">API endpoint information</response>
    /// <response code="400">Bad arguments</response>
    /// <response code="404">Not found</response>
    /// <response code="403">Forbidden</response>
    [HttpGet]
    [AllowNoLicenceAccess]
    public async Task<IActionResult> GetList(CancellationToken cancellationToken)
    {
        if (await AuthorizeConfigurationAsync(cancellationToken) is false)
        {
            return Challenge(CurrentContext);
        }

        var moduleOption = GetModule();
        if (moduleOption.IsNone())
        {
            return ApiServerNotConfigured();
        }

        // Sorts by endpoint name with a culture-invariant, case-insensitive order. For example,
        // "beta", "Alpha" and "gamma" are listed as Alpha, beta, gamma.
        var sorted = moduleOption.Value.Endpoints.Items.OrderBy(x => x.Configuration.Definition.EndpointName, StringComparer.InvariantCultureIgnoreCase);

        var result = customApiEndpointDtoBuilder.ToDto(moduleOption.Value, sorted);
        // The list response carries no document-version ETag, unlike the single-endpoint replies.
        return Ok(result);
    }

    /// <summary>
    /// Create an API endpoint
    /// </summary>
    /// <response code="201">API endpoint information</response>
    /// <response code="400">Bad arguments</response>
    /// <response code="409">Already exists</response>
    /// <response code="403">Forbidden</response>
    [HttpPost]
    public async Task<IActionResult> Create([FromBody] ApiServerEndpointCreateRequestDto dto, CancellationToken cancellationToken)
    {
        if (await AuthorizeConfigurationAsync(cancellationToken) is false)
        {
            return Challenge(CurrentContext);
        }

        var moduleOption = GetModule();
        if (moduleOption.IsNone())
        {
            return ApiServerNotConfigured();
        }

        // Create validates against the module environment, like Patch, and the flag below relaxes
        // the URL path rule only for creation.
        var validator = new ApiServerEndpointCreateRequestValidator(this);
        // A new item may leave its URL path empty: the service then gives it the default path.
        validator.Validate(moduleOption.Value.Environment, dto, allowEmptyUrlPath: true);

        if (ModelState.IsValid == false)
        {
            return ErrorResponseBuilder.BadArguments(ModelState);
        }

        // Each optional input becomes an F# None when absent. Null or empty name and path map
        // through SomeIfNotNullOrEmptyString, and a null handler or Enabled becomes None. Enabled
        // true maps to CustomApiEndpointToggle.Enabled and false to Disabled.
        var result = await apiServerEndpointManagementService.CreateEndpointAsync(CurrentContext.InitiatorContext, CurrentContext.Space, new CreateEndpointRequest(
            endpointName: dto.EndpointName.SomeIfNotNullOrEmptyString(),
            urlPath: dto.UrlPath.SomeIfNotNullOrEmptyString(),
            handler: dto.Handler is null ? Microsoft.FSharp.Core.FSharpOption<Morph.Server.FSLogic.Models.CustomApiServer.ApiEndpointHandlerConfiguration>.None
                : CustomEndpointHandlerDtoBuilder.ToModel(dto.Handler),
            toggle: dto.Enabled is null ? Microsoft.FSharp.Core.FSharpOption<Morph.Server.FSLogic.Models.CustomApiServer.CustomApiEndpointToggle>.None
                : (dto.Enabled.Value ? CustomApiEndpointToggle.Enabled : CustomApiEndpointToggle.Disabled)));

        var resultDto = customApiEndpointDtoBuilder.ToDto(moduleOption.Value, result);
        // Builds the Location header from the Get action's route with the new endpoint id, made
        // absolute using the current request.
        var uri = Morph.Server.WebConsole.Helper.UrlBuilderHelper.BuildAbsoluteUri(this.Request, Url.Action(nameof(Get), new { id = result.Definition.EndpointId }));
        return CreatedWithDocumentVersionETag(uri, resultDto, result.Configuration);
    }

    /// <summary>
    /// Delete an API endpoint
    /// </summary>
    /// <response code="204">API endpoint deleted</response>
    /// <response code="400">Bad arguments</response>
    /// <response code="404">Not found</response>
    /// <response code="403">Forbidden</response>
    [HttpDelete("{id}")]
    public async Task<IActionResult> Delete([Required] string id, CancellationToken cancellationToken)
    {
        // Delete neither looks up the module nor checks that the endpoint exists before calling
        // the service.
        if (await AuthorizeConfigurationAsync(cancellationToken) is false)
        {
            return Challenge(CurrentContext);
        }

        // The version match condition lets the service tie the delete to a specific document
        // version.
        await apiServerEndpointManagementService.DeleteEndpointAsync(CurrentContext.InitiatorContext, CurrentContext.Space,
            new DeleteEndpointRequest(endpointId: ApiEndpointId.FromString(id), documentVersionMatchCondition: GetDocumentVersionMatchCondition()));
        // A successful delete returns 204 with no body.
        return NoContent();
    }
}
