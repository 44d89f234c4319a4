/*
 * Binds the shared request-samples actions to OData endpoints under a space's api-server route.
 * Each hook delegates to something else: ODataEndpointId.FromString parses ids, and existence is
 * checked against the module's OData endpoints. The sample store comes from the injected registry
 * service, and ApiEndpointRequestSamplesListDtoBuilder builds the responses. The controller keeps
 * no state beyond that injected service.
 */
using Morph.Server.BusinessLogic.Services.CustomApiServer;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.V1.CustomApiServer.EndpointRequestSamples;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;
using Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer;
using Morph.Server.WebConsole.Filters;
using Microsoft.AspNetCore.Mvc;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using DocumentPatch = Morph.Server.Dto.V1.CustomApiServer.Endpoints.DocumentPatch;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// spaceid and endpointId come from this prefix; the base class actions add
    /// items/{result}/{httpMethod?} after it.
    /// </summary>
    [Route("api/v1/space/{spaceid}/api-server/odata/{endpointId}/request-samples")]
    [TrackRecentSection(TrackedFeature.ApiEndpoint)]
    public class ODataEndpointRequestSamplesController : EndpointRequestSamplesControllerBase<
        ODataEndpointId,
        IODataModuleRequestSamples>
    {
        /// <summary>
        /// Gives the per-module OData sample store that TryGetRegistry returns, or None when the
        /// module has none.
        /// </summary>
        private readonly IODataRequestSamplesRegistryService requestSamplesRegistryService;

        public ODataEndpointRequestSamplesController(
            IODataRequestSamplesRegistryService odataRequestSamplesRegistryService)
        {
            this.requestSamplesRegistryService = odataRequestSamplesRegistryService;
        }

        protected override ODataEndpointId ParseId(string endpointId) =>
            ODataEndpointId.FromString(endpointId);

        /// <summary>
        /// An endpoint counts as existing when the module's OData endpoint lookup yields Some.
        /// </summary>
        protected override bool EndpointExists(ApiServerModule module, ODataEndpointId endpointId) =>
            OptionExt.IsSome(module.ODataEndpoints.TryGetEndpointOption(endpointId));

        protected override string EndpointNotFoundMessage => "OData endpoint not found";

        protected override FSharpOption<IODataModuleRequestSamples> TryGetRegistry(ApiServerModule module) =>
            requestSamplesRegistryService.TryGetFor(module);

        /// <summary>
        /// Used when the module has no sample store, so the client still gets a list shape for this
        /// endpoint id.
        /// </summary>
        protected override ApiEndpointRequestSamplesListDto EmptyDto(ODataEndpointId endpointId) =>
            ApiEndpointRequestSamplesListDtoBuilder.Empty(endpointId);

        protected override ApiEndpointRequestSamplesListDto ToDto(
            ODataEndpointId endpointId,
            ApiServerTransaction[] transactions,
            ApiServerEnvironmentSettings settings,
            ApiEndpointRequestSampleSegmentDto? include) =>
            ApiEndpointRequestSamplesListDtoBuilder.ToDto(endpointId, transactions, settings, include);
    }
}
