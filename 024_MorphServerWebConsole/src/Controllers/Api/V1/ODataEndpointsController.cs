/*
 * Serves a space's OData endpoint configurations over REST: list, read, create, full replace
 * (PUT), JSON Patch and delete, plus two read-only lookups that inspect a data file's columns.
 * Every action first awaits configuration authorization and answers with a challenge if it fails.
 * Read actions need the module from GetModule; create and patch also need it beforehand, while PUT
 * and delete call the management service without it. After a write, the module is read again so
 * the DTO builder works from post-write state. PUT, PATCH and DELETE pass
 * GetDocumentVersionMatchCondition to the service, and single-endpoint responses carry an ETag
 * taken from the endpoint configuration.
 */
namespace Morph.Server.WebConsole.Controllers.Api.V1;

using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.CustomApiServer;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels;
using Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Validators;
using FieldContracts = Morph.FSContracts;

[Route("api/v1/space/{spaceid}/api-server/odata")]
[TrackRecentSection(TrackedFeature.Apps_CustomApiServer)]
public class ODataEndpointsController : ApiServerControllerBase
{
    private readonly IODataEndpointManagementService odataEndpointManagementService;
    private readonly IODataEndpointDtoBuilder odataEndpointDtoBuilder;
    private readonly ODataHandler odataHandler;

    public ODataEndpointsController(
        IODataEndpointManagementService odataEndpointManagementService,
        IODataEndpointDtoBuilder odataEndpointDtoBuilder,
        ODataHandler odataHandler)
    {
        this.odataEndpointManagementService = odataEndpointManagementService;
        this.odataEndpointDtoBuilder = odataEndpointDtoBuilder;
        this.odataHandler = odataHandler;
    }

    #region Actions

    [HttpGet]
    [AllowNoLicenceAccess]
    public async Task<IActionResult> GetList(CancellationToken cancellationToken)
    {
        if (!await this.AuthorizeConfigurationAsync(cancellationToken))
            return this.Challenge(this.CurrentContext);
        var moduleOption = this.GetModule();
        if (moduleOption.IsNone())
            return this.ApiServerNotConfigured();

        // Sorting uses the invariant culture and ignores case, so names "beta", "Alpha", "gamma"
        // come out as Alpha, beta, gamma rather than in ordinal order with capitals first.
        var endpoints = moduleOption.Value.ODataEndpoints.Items
          .OrderBy(x => x.Configuration.Definition.EndpointName, StringComparer.InvariantCultureIgnoreCase);

        return this.Ok(this.odataEndpointDtoBuilder.ToSimpleDto(moduleOption.Value, endpoints));
    }

    [HttpGet("columns")]
    [AllowNoLicenceAccess]
    public async Task<IActionResult> GetDatasetColumns(
        [FromQuery][System.ComponentModel.DataAnnotations.Required] string filePath, CancellationToken cancellationToken)
    {
        // LoadFields returns exactly one usable part: either fields with a null result, or null
        // fields with a ready error response that must be returned as is.
        var (fields, failResult) = await this.LoadFields(filePath, cancellationToken);
        if (failResult != null)
            return failResult;

        var dto = new ODataDatasetInfoDto
        {
            Columns = fields.Select(f => f.Name).ToArray()
        };
        return this.Ok(dto);
    }

    [HttpGet("autodetect")]
    [AllowNoLicenceAccess]
    public async Task<IActionResult> AutoDetectColumnTypes(
        [FromQuery][System.ComponentModel.DataAnnotations.Required] string filePath, CancellationToken cancellationToken)
    {
        var (fields, failResult) = await this.LoadFields(filePath, cancellationToken);
        if (failResult != null)
            return failResult;

        var dto = new ODataDatasetColumnTypesDto
        {
            Columns = fields.Select(f =>
            {
                // The second detected value is discarded; only nullability and the export type
                // reach the DTO, and the type is sent as the enum value's name via ToString.
                var (isNullable, _, exportType) = ODataTypeDetector.DetectBasicExportType(f, 80);
                return new ODataDatasetColumnTypeDto
                {
                    Name = f.Name,
                    Type = exportType.ToString(),
                    IsNullable = isNullable,
                };
            }).ToArray()
        };
        return this.Ok(dto);
    }

    [HttpGet("{id}")]
    [AllowNoLicenceAccess]
    public async Task<IActionResult> Get(string id, CancellationToken cancellationToken)
    {
        if (!await this.AuthorizeConfigurationAsync(cancellationToken))
            return this.Challenge(this.CurrentContext);
        var moduleOption = this.GetModule();
        if (moduleOption.IsNone())
            return this.ApiServerNotConfigured();

        // An id that matches no endpoint in the current module yields a 404 rather than an empty
        // DTO.
        var endpointOption = moduleOption.Value.ODataEndpoints.TryGetEndpointOption(ODataEndpointId.FromString(id));
        if (endpointOption.IsNone())
            return ErrorResponseBuilder.NotFound("Endpoint not found");

        var dto = this.odataEndpointDtoBuilder.ToFullDto(
            moduleOption.Value, endpointOption.Value, this.CurrentContext.Space, cancellationToken);
        // The ETag is derived from the endpoint's configuration, so the client receives the
        // version that belongs to exactly this configuration snapshot.
        return this.OkWithDocumentVersionETag(dto, endpointOption.Value.Configuration);
    }

    [HttpPost]
    public async Task<IActionResult> Create(
        [FromBody] ODataEndpointCreateRequestDto create, CancellationToken cancellationToken)
    {
        if (!await this.AuthorizeConfigurationAsync(cancellationToken))
            return this.Challenge(this.CurrentContext);
        var moduleOption = this.GetModule();
        if (moduleOption.IsNone())
            return this.ApiServerNotConfigured();

        // The validator records problems in this controller's ModelState and checks against the
        // module's environment, so the IsValid test below is what actually rejects bad input.
        new ODataEndpointCreateRequestValidator(this).Validate(moduleOption.Value.Environment, create);
        if (!this.ModelState.IsValid)
            return ErrorResponseBuilder.BadArguments(this.ModelState);

        // Request mapping rules: a null or empty name or URL path becomes None; a null data file
        // path becomes ""; null columns become an empty array; Enabled is tri-state, so null gives
        // None, true gives Some Enabled and false gives Some Disabled.
        var createdEndpoint = await this.odataEndpointManagementService.CreateEndpointAsync(
            this.CurrentContext.InitiatorContext,
            this.CurrentContext.Space,
            new CreateODataEndpointRequest(
                create.EndpointName.SomeIfNotNullOrEmptyString(),
                create.UrlPath.SomeIfNotNullOrEmptyString(),
                create.DataFilePath ?? "",
                ToColumns(create.Columns),
                create.Enabled.HasValue
                    ? (create.Enabled.Value
                        ? FSharpOption<CustomApiEndpointToggle>.Some(CustomApiEndpointToggle.Enabled)
                        : FSharpOption<CustomApiEndpointToggle>.Some(CustomApiEndpointToggle.Disabled))
                    : FSharpOption<CustomApiEndpointToggle>.None));

        // The module read before creation does not include the new endpoint, so the builder needs
        // fresh state; if the module is gone by now the endpoint was still created, yet the client
        // sees the not-configured response.
        moduleOption = this.GetModule();  // refetch module
        if (moduleOption.IsNone())
            return this.ApiServerNotConfigured();
        var dto = this.odataEndpointDtoBuilder.ToFullDto(
            moduleOption.Value, createdEndpoint, this.CurrentContext.Space, cancellationToken);

        // The Location URI points at the Get action for the new endpoint's id, made absolute from
        // the current request.
        var createdUri = UrlBuilderHelper.BuildAbsoluteUri(
          this.Request, this.Url.Action("Get", new { id = createdEndpoint.Definition.EndpointId }));

        return this.CreatedWithDocumentVersionETag(createdUri, dto, createdEndpoint.Configuration);
    }

    [HttpPatch("{id}")]
    public async Task<IActionResult> Patch(
        string id,
        [FromBody] JsonPatchDocument<ODataEndpointConfigurationUpdateRequestDto> patch,
        CancellationToken cancellationToken)
    {
        if (!await this.AuthorizeConfigurationAsync(cancellationToken))
            return this.Challenge(this.CurrentContext);
        var moduleOption = this.GetModule();
        if (moduleOption.IsNone())
            return this.ApiServerNotConfigured();

        var endpointOption = moduleOption.Value.ODataEndpoints.TryGetEndpointOption(ODataEndpointId.FromString(id));
        if (endpointOption.IsNone())
            return ErrorResponseBuilder.NotFound("Endpoint not found");

        // The patch is applied to a DTO built from the current configuration, so fields the patch
        // does not touch keep their stored values; patch errors and validator errors both land in
        // ModelState and are checked together below.
        var requestDto = this.odataEndpointDtoBuilder.AsUpdateRequestDto(endpointOption.Value.Configuration);
        patch.ApplyTo(requestDto, this.ModelState);
        new ODataEndpointConfigurationUpdateRequestValidator(this).Validate(requestDto);
        if (!this.ModelState.IsValid)
            return ErrorResponseBuilder.BadArguments(this.ModelState);

        // Uses the id of the endpoint that was found, not the raw route string, and sends every
        // field of the patched DTO, so the service receives a full configuration.
        var updatedEndpoint = await this.odataEndpointManagementService.UpdateEndpointAsync(
            this.CurrentContext.InitiatorContext,
            this.CurrentContext.Space,
            new UpdateODataEndpointRequest(
                endpointOption.Value.EndpointId,
                requestDto.EndpointName,
                requestDto.UrlPath,
                requestDto.DataFilePath ?? "",
                ToColumns(requestDto.Columns),
                requestDto.Enabled ? CustomApiEndpointToggle.Enabled : CustomApiEndpointToggle.Disabled,
                this.GetDocumentVersionMatchCondition()));

        moduleOption = this.GetModule();  // refetch module
        if (moduleOption.IsNone())
            return this.ApiServerNotConfigured();
        var dto = this.odataEndpointDtoBuilder.ToFullDto(
            moduleOption.Value, updatedEndpoint, this.CurrentContext.Space, cancellationToken);

        return this.OkWithDocumentVersionETag(dto, updatedEndpoint.Configuration);
    }

    [HttpPut("{id}")]
    public async Task<IActionResult> Update(
        string id,
        [FromBody] ODataEndpointConfigurationUpdateRequestDto update,
        CancellationToken cancellationToken)
    {
        if (!await this.AuthorizeConfigurationAsync(cancellationToken))
            return this.Challenge(this.CurrentContext);

        new ODataEndpointConfigurationUpdateRequestValidator(this).Validate(update);
        if (!this.ModelState.IsValid)
            return ErrorResponseBuilder.BadArguments(this.ModelState);

        // No module or endpoint lookup happens first; whether the id exists is left to the
        // management service.
        var updatedEndpoint = await this.odataEndpointManagementService.UpdateEndpointAsync(
            this.CurrentContext.InitiatorContext,
            this.CurrentContext.Space,
            new UpdateODataEndpointRequest(
                ODataEndpointId.FromString(id),
                update.EndpointName,
                update.UrlPath,
                update.DataFilePath ?? "",
                ToColumns(update.Columns),
                update.Enabled ? CustomApiEndpointToggle.Enabled : CustomApiEndpointToggle.Disabled,
                this.GetDocumentVersionMatchCondition()));

        // The module is read only after the update, so the DTO reflects the written state.
        var moduleOption = this.GetModule();
        if (moduleOption.IsNone())
            return this.ApiServerNotConfigured();
        var dto = this.odataEndpointDtoBuilder.ToFullDto(
            moduleOption.Value, updatedEndpoint, this.CurrentContext.Space, cancellationToken);

        return this.OkWithDocumentVersionETag(dto, updatedEndpoint.Configuration);
    }

    [HttpDelete("{id}")]
    public async Task<IActionResult> Delete(
        [System.ComponentModel.DataAnnotations.Required] string id, CancellationToken cancellationToken)
    {
        if (!await this.AuthorizeConfigurationAsync(cancellationToken))
            return this.Challenge(this.CurrentContext);

        await this.odataEndpointManagementService.DeleteEndpointAsync(
            this.CurrentContext.InitiatorContext,
            this.CurrentContext.Space,
            new DeleteODataEndpointRequest(
                ODataEndpointId.FromString(id),
                this.GetDocumentVersionMatchCondition()));
        return this.NoContent();
    }

    #endregion

    #region Internals

    /// <summary>
    /// Copies each column's name and type unchanged; for example one column {Name "Id", Type
    /// "Int32"} gives one ODataColumn("Id", "Int32"), and null input gives an empty array rather
    /// than null.
    /// </summary>
    private static ODataColumn[] ToColumns(UpdateODataColumnDto[]? columns) =>
        columns?.Select(c => new ODataColumn(c.Name, c.Type)).ToArray()
        ?? Array.Empty<ODataColumn>();

    /// <summary>
    /// Shared by both column lookups; the ModelState check comes first so a missing required
    /// filePath is reported as bad arguments before any authorization or file access.
    /// </summary>
    private async Task<(FieldContracts.Field[], IActionResult)> LoadFields(string filePath, CancellationToken cancellationToken)
    {
        if (!this.ModelState.IsValid)
            return (null, ErrorResponseBuilder.BadArguments(this.ModelState));
        if (!await this.AuthorizeConfigurationAsync(cancellationToken))
            return (null, this.Challenge(this.CurrentContext));

        // The file path is resolved within the current space, and a null result is the only signal
        // that the file could not be loaded, which the caller sees as a 404.
        var fields = this.odataHandler.LoadDatasetFields(this.CurrentContext.Space, filePath, cancellationToken);
        if (fields == null)
            return (null, ErrorResponseBuilder.NotFound("Data file not found."));

        // On success the error slot is null, which is what callers test to decide whether to
        // continue.
        return (fields, null);
    }

    #endregion
}
