/*
 * Serves the shared GET and DELETE actions for an endpoint's stored request samples, leaving the
 * endpoint kind to derived controllers. Both actions first run ResolveEndpointAsync, which
 * authorizes the caller, parses the route id, loads the module and checks that the endpoint
 * exists. It hands back either a ready failure result or the module and parsed id. The actions
 * then ask the derived class for the sample store, read or purge transactions filtered by result
 * type and optional HTTP method, and shape the reply through the derived DTO hooks.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.CustomApiServer;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using Morph.Server.Dto.V1.CustomApiServer.EndpointRequestSamples;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer;
using Morph.Server.WebConsole.Helper;
using DocumentPatch = Morph.Server.Dto.V1.CustomApiServer.Endpoints.DocumentPatch;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    public abstract class EndpointRequestSamplesControllerBase<TKey, TStore> : ApiServerControllerBase
        where TStore : class, IModuleRequestSamples<TKey>
    {
        /// <summary>
        /// Turns the raw route segment into the derived controller's key type; it runs only after
        /// authorization has succeeded.
        /// </summary>
        protected abstract TKey ParseId(string endpointId);

        protected abstract bool EndpointExists(ApiServerModule module, TKey endpointId);

        protected abstract string EndpointNotFoundMessage { get; }

        /// <summary>
        /// None means the module has no sample store: GetItems then answers with EmptyDto and
        /// PurgeRequests does nothing.
        /// </summary>
        protected abstract FSharpOption<TStore> TryGetRegistry(ApiServerModule module);

        protected abstract ApiEndpointRequestSamplesListDto EmptyDto(TKey endpointId);

        protected abstract ApiEndpointRequestSamplesListDto ToDto(
            TKey endpointId,
            ApiServerTransaction[] transactions,
            ApiServerEnvironmentSettings settings,
            ApiEndpointRequestSampleSegmentDto? include);

        /// <summary>
        /// The optional httpMethod segment is turned into an option by SomeIfNotNullOrWhiteSpace
        /// before it reaches the store's filter.
        /// </summary>
        [HttpGet("items/{result}/{httpMethod?}")]
        public async Task<IActionResult> GetItems(
            string endpointId,
            [FromRoute(Name = "result")] ApiEndpointRequestResultTypeDto resultTypeDto,
            [FromQuery(Name = "include")] ApiEndpointRequestSampleSegmentDto? include,
            [FromRoute(Name = "httpMethod")] string? optionalHttpMethod,
            CancellationToken cancellationToken)
        {
            var (failure, module, id) = await ResolveEndpointAsync(endpointId, cancellationToken);
            // On failure, module and id hold defaults, so the null-forgiving uses below depend on
            // this early return.
            if (failure != null) return failure;

            var resultType = ApiEndpointRequestResultTypeDtoBuilder.ToModel(resultTypeDto);
            var registryOption = TryGetRegistry(module!);

            if (OptionExt.IsNone(registryOption))
                return Ok(EmptyDto(id!));

            var transactions = registryOption.Value.GetAllBy(
                    id!,
                    resultType,
                    OptionExt.SomeIfNotNullOrWhiteSpace(optionalHttpMethod));

            return Ok(ToDto(id!, transactions, module!.Environment.Settings, include));
        }

        [HttpDelete("items/{result}/{httpMethod?}")]
        public async Task<IActionResult> PurgeRequests(
            string endpointId,
            [FromRoute(Name = "result")] ApiEndpointRequestResultTypeDto resultTypeDto,
            [FromRoute(Name = "httpMethod")] string? optionalHttpMethod,
            CancellationToken cancellationToken)
        {
            var (failure, module, id) = await ResolveEndpointAsync(endpointId, cancellationToken);
            if (failure != null) return failure;

            var resultType = ApiEndpointRequestResultTypeDtoBuilder.ToModel(resultTypeDto);
            // A missing store is not an error here: the purge is skipped and the caller still gets
            // 204 No Content.
            OptionExt.MatchSome(
                TryGetRegistry(module!),
                x =>
                {
                    x.Purge(
                        id!,
                        resultType,
                        OptionExt.SomeIfNotNullOrWhiteSpace(optionalHttpMethod));
                });

            return NoContent();
        }

        /// <summary>
        /// Either Failure is set while Module is null and Id is default, or Failure is null and
        /// both Module and Id are filled.
        /// </summary>
        private async Task<(IActionResult? Failure, ApiServerModule? Module, TKey Id)> ResolveEndpointAsync(
            string endpointId,
            CancellationToken cancellationToken)
        {
            // Authorization runs before ParseId, so an unauthenticated caller gets a challenge
            // rather than any error from parsing the id.
            if (!await AuthorizeConfigurationAsync(cancellationToken))
                return (Challenge(CurrentContext), null, default);

            var id = ParseId(endpointId);
            var module = GetModule();

            if (OptionExt.IsNone(module))
                return (ApiServerNotConfigured(), null, default);

            // Answers 404 with the derived controller's message when the module has no endpoint
            // with this id.
            if (!EndpointExists(module.Value, id))
                return (ErrorResponseBuilder.NotFound(EndpointNotFoundMessage), null, default);

            return (null, module.Value, id);
        }
    }
}
