/*
 * Serves the admin HTTP API for webhook gateway endpoints: list, fetch, create, rotate secret,
 * clear queue, rename, change authentication, bind a task, send a test call and delete. Each
 * action turns route values and body DTOs into service request objects, mostly through
 * GatewayAdminDtoBuilder. It then calls IWebHookEndpointManagementService and maps the returned
 * endpoint models back through GatewayEndpointDtoMapper. Every mutating call passes the initiator
 * context from ICurrentInitiatorContext, while the list, fetch and test lookups do not. The test
 * action posts the caller's JSON to the endpoint's own URL and hands back the remote response
 * body.
 */
using System;
using System.Net.Http;
using System.Text;
using Morph.FSContracts;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.WebConsole.Filters;
using WebHookEndpointDetailsDto =
    Morph.Server.Dto.V1.Admin.WebHookGateway.WebHookEndpointDetailsDto;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using Morph.Server.Dto.V1.Admin.WebHookGateway;
using System.Collections.Generic;
using System.Linq;

using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using System.Threading;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.WebConsole.Controllers.Api.V1.Admin
{
    /// <summary>
    /// All actions share this route prefix, require the admin access policy and run behind
    /// RequireInitiatorContextAttribute, which is resolved from dependency injection.
    /// </summary>
    [Route("api/v1/admin/gateway/endpoints")]
    [AuthorizeAccessRoles(Policy = AccessPolicies.AdminAccess)]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
    public class GatewayEndpointsConfigurationApiController : BaseApiController
    {
        /// <summary>
        /// Every action goes through this service; the controller keeps no endpoint state of its
        /// own.
        /// </summary>
        private readonly IWebHookEndpointManagementService _endpointManagementService;
        /// <summary>
        /// Its async ToDto overloads produce either the item DTO or the details DTO, depending on
        /// which model the service returns.
        /// </summary>
        private readonly GatewayEndpointDtoMapper _gatewayEndpointDtoMapper;
        /// <summary>
        /// Read per request and passed as the first argument of each create, change and delete
        /// call.
        /// </summary>
        private readonly ICurrentInitiatorContext _currentContext;

        public GatewayEndpointsConfigurationApiController(IWebHookEndpointManagementService endpointManagementService, GatewayEndpointDtoMapper gatewayEndpointDtoMapper, ICurrentInitiatorContext currentContext)
        {
            _endpointManagementService = endpointManagementService;
            _gatewayEndpointDtoMapper = gatewayEndpointDtoMapper;
            _currentContext = currentContext;
        }


        [HttpGet]
        public async Task<IActionResult> GetEndpointsListAsync(CancellationToken cancellationToken)
        {
            // The response carries both the endpoint values and the tenant quota, and both go into
            // the result.
            ListEndpointsResponse endpoints = await _endpointManagementService.ListWebHookEndpointsAsync(cancellationToken);

            List<WebHookEndpointItemDto> endpointDtos = new();
            // Mapping is awaited one endpoint at a time, so the DTO array keeps the service's
            // order.
            foreach (WebHookEndpoint endpoint in endpoints.Values)
            {
                WebHookEndpointItemDto dto = await _gatewayEndpointDtoMapper.ToDto(endpoint);
                endpointDtos.Add(dto);
            }

            // The quota goes through the static builder, while endpoints go through the injected
            // mapper.
            WebHookEndpointsListDto dtoResult = new()
            {
                Values = endpointDtos.ToArray(),
                TenantQuota = GatewayAdminDtoBuilder.ToDto(endpoints.TenantQuota)
            };
            return Ok(dtoResult);
        }

        [HttpGet("{webhookEndpointId}")]
        public async Task<IActionResult> GetWebhookEndpointAsync(
            [Required] string webhookEndpointId,
            CancellationToken cancellationToken)
        {
            // The lookup yields an F# option. Some maps to 200 with the item DTO, and None maps to
            // a 404 "Endpoint not found".
            Microsoft.FSharp.Core.FSharpOption<WebHookEndpoint> model = await _endpointManagementService.TryGetWebHookEndpointByIdAsync(webhookEndpointId, cancellationToken);
            return await model.MatchAsync(
                onSome: async e =>
                {
                    WebHookEndpointItemDto dto = await _gatewayEndpointDtoMapper.ToDto(e);
                    return (IActionResult)Ok(dto);
                },
                onNone: () =>
                {
                    // Both branches must return a Task, so the 404 is wrapped in an already
                    // completed task.
                    return Task.FromResult((IActionResult)ErrorResponseBuilder.NotFound("Endpoint not found"));
                }
            );
        }

        [HttpPost]
        public async Task<IActionResult> CreateWebhookEndpointAsync(
            [FromBody] WebHookEndpointCreateRequestDto requestDto,
            CancellationToken cancellationToken)
        {
            // A missing or unreadable body surfaces here as an exception rather than as a 400
            // built by this method.
            if (requestDto is null)
            {
                throw new ArgumentNullException(nameof(requestDto));
            }

            CreateEndpointRequest request = GatewayAdminDtoBuilder.ToRequest(requestDto);
            // ToActionResultAsync turns the service response into an action result and runs the
            // lambda only to shape the success case.
            var response = await _endpointManagementService.CreateEndpointAsync(
                _currentContext.InitiatorContext, request, cancellationToken);

            return await response.ToActionResultAsync(
                async r =>
                {
                    // Create and secret change map to the details DTO aliased in the usings,
                    // whereas the other mutations return the item DTO.
                    WebHookEndpointDetailsDto dto = await _gatewayEndpointDtoMapper.ToDto(r);
                    return Ok(dto);
                });
        }

        [HttpPost("{webhookEndpointId}/changeSecret")]
        public async Task<IActionResult> ChangeWebhookEndpointSecretAsync(
            [Required] string webhookEndpointId,
            CancellationToken cancellationToken)
        {
            // Only the route id is needed; this action reads no body.
            ChangeEndpointSecretRequest request = new(webhookEndpointId);
            var response = await _endpointManagementService.ChangeEndpointSecretAsync(_currentContext.InitiatorContext, request, cancellationToken);

            return await response.ToActionResultAsync(
                async r =>
                {
                    WebHookEndpointDetailsDto dto = await _gatewayEndpointDtoMapper.ToDto(r);
                    return Ok(dto);
                });
        }

        [HttpPost("{webhookEndpointId}/clearQueue")]
        public async Task<IActionResult> ClearWebhookEndpointQueueAsync(
            [Required] string webhookEndpointId,
            [FromBody] WebHookEndpointClearRequestDto requestDto,
            CancellationToken cancellationToken)
        {
            // The secret from the body travels with the id into the clear request.
            ClearEndpointRequest request = new(webhookEndpointId, requestDto.Secret);

            var response = await _endpointManagementService.ClearEndpointQueueAsync(_currentContext.InitiatorContext, request, cancellationToken);

            return await response.ToActionResultAsync(
                async x =>
                {
                    WebHookEndpointItemDto dto = await _gatewayEndpointDtoMapper.ToDto(x);
                    return Ok(dto);
                });
        }

        [HttpPost("{webhookEndpointId}/rename")]
        public async Task<IActionResult> RenameWebhookEndpointAsync(
            [Required] string webhookEndpointId,
            [FromBody] WebHookEndpointRenameRequestDto requestDto,
            CancellationToken cancellationToken)
        {
            if (requestDto is null)
            {
                throw new ArgumentNullException(nameof(requestDto));
            }

            // The builder combines the route id with the body's fields, and the same pattern is
            // used for authentication and task binding below.
            RenameEndpointRequest request = GatewayAdminDtoBuilder.ToRequest(webhookEndpointId, requestDto);
            var response = await _endpointManagementService.RenameEndpointAsync(_currentContext.InitiatorContext, request, cancellationToken);

            return await response.ToActionResultAsync(
                async x =>
                {
                    WebHookEndpointItemDto dto = await _gatewayEndpointDtoMapper.ToDto(x);
                    return Ok(dto);
                });
        }

        [HttpPost("{webhookEndpointId}/changeAuthentication")]
        public async Task<IActionResult> ChangeWebhookEndpointAuthenticationAsync(
            [Required] string webhookEndpointId,
            [FromBody] WebHookEndpointChangeAuthenticationRequestDto requestDto,
            CancellationToken cancellationToken)
        {
            if (requestDto is null)
            {
                throw new ArgumentNullException(nameof(requestDto));
            }

            ChangeAuthenticationRequest request = GatewayAdminDtoBuilder.ToRequest(webhookEndpointId, requestDto);

            var response = await _endpointManagementService.ChangeEndpointAuthenticationAsync(
                _currentContext.InitiatorContext, request, cancellationToken);

            return await response.ToActionResultAsync(
                async x =>
                {
                    WebHookEndpointItemDto dto = await _gatewayEndpointDtoMapper.ToDto(x);
                    return Ok(dto);
                });
        }

        [HttpPost("{webhookEndpointId}/bindTask")]
        public async Task<IActionResult> BindTask(
            [Required] string webhookEndpointId,
            [FromBody] WebHookEndpointBindTaskRequestDto requestDto,
            CancellationToken cancellationToken)
        {
            if (requestDto is null)
            {
                throw new ArgumentNullException(nameof(requestDto));
            }

            ChangeEndpointTaskBoundRequest request = GatewayAdminDtoBuilder.ToRequest(webhookEndpointId, requestDto);

            var response = await _endpointManagementService.ChangeEndpointTaskBoundAsync(
                _currentContext.InitiatorContext, request, cancellationToken);

            return await response.ToActionResultAsync(
                async x =>
                {
                    WebHookEndpointItemDto dto = await _gatewayEndpointDtoMapper.ToDto(x);
                    return Ok(dto);
                });
        }

        [HttpPost("{webhookEndpointId}/test")]
        public async Task<IActionResult> TestWebhookEndpointAsync(
            [Required] string webhookEndpointId,
            [FromBody] WebHookEndpointTestRequestDto requestDto,
            CancellationToken cancellationToken)
        {
            if (requestDto is null)
            {
                throw new ArgumentNullException(nameof(requestDto));
            }

            // The endpoint is looked up without the initiator context, as in the plain fetch
            // above.
            Microsoft.FSharp.Core.FSharpOption<WebHookEndpoint> model = await _endpointManagementService.TryGetWebHookEndpointByIdAsync(webhookEndpointId, cancellationToken);

            return await model.MatchAsync<WebHookEndpoint, ObjectResult>(
                onSome: async endpoint =>
                {
                    // Any endpoint that is not a regular webhook is rejected with a
                    // ValidationException before any HTTP call is made.
                    if (!endpoint.WebHookType.IsRegularWebhook)
                    {
                        throw new ValidationException("Only regular webhook endpoints can be tested");
                    }
                    // The query always carries param=test, and URL-parameter authentication
                    // appends its pair after it.
                    List<KeyValuePair<string, string>> parameters = [new ("param", "test")];

                    using HttpClient client = new();

                    using StringContent content = new(requestDto.BodyContent, Encoding.UTF8, "application/json");

                    // Header authentication goes on the request headers (content header names go on
                    // the content headers) and URL-parameter
                    // authentication joins the query pairs; an authentication kind not matched
                    // here throws NotSupportedException instead of sending an unauthenticated
                    // request.
                    switch (endpoint.Authentication)
                    {
                        case { IsNone: true }:
                            break;
                        case EndpointAuthentication.ByHeader byHeader:
                            // TryAddWithoutValidation returns false for names the request header
                            // collection refuses, which sends that pair to the content headers
                            // instead.
                            if (!client.DefaultRequestHeaders.TryAddWithoutValidation(byHeader.headerName, byHeader.headerValue))
                            {
                                content.Headers.Add(byHeader.headerName, byHeader.headerValue);
                            }
                            break;
                        case EndpointAuthentication.ByUrlParameter byParameter:
                            parameters.Add(new(byParameter.parameterName, byParameter.parameterValue));
                            break;
                        default:
                            throw new NotSupportedException();
                    }

                    string url = endpoint.Url;
                    // Keys and values are escaped separately. For example, the pairs (param, test)
                    // and (api key, a&b) become "param=test&api%20key=a%26b".
                    string paramsString = string.Join("&", parameters.Select(x => $"{Uri.EscapeDataString(x.Key)}={Uri.EscapeDataString(x.Value)}"));

                    // An endpoint URL that already has a query is extended with '&'. For example,
                    // "/hook?x=1" becomes "/hook?x=1&param=test", and "/hook" becomes
                    // "/hook?param=test".
                    url = url.Contains("?") ? $"{url}&{paramsString}" : $"{url}?{paramsString}";

                    using HttpResponseMessage result = await client.PostAsync(url, content, cancellationToken);
                    // A non-success status throws HttpRequestException, so the Ok below is reached
                    // only for 2xx replies.
                    result.EnsureSuccessStatusCode();

                    // The body is returned as raw text, whatever content type the remote end sent.
                    string responseBody = await result.Content.ReadAsStringAsync();
                    return Ok(new WebHookEndpointTestResponseDto {BodyContent = responseBody});
                },
                onNone: () =>
                {
                    // The generic arguments fix the branch type to ObjectResult, so the NotFound
                    // result needs no cast here.
                    return Task.FromResult(ErrorResponseBuilder.NotFound("Endpoint not found"));
                });
        }

        [HttpDelete("{webhookEndpointId}")]
        public async Task<IActionResult> DeleteWebhookEndpointAsync(
            [Required] string webhookEndpointId,
            CancellationToken cancellationToken)
        {
            // Deletion takes only the route id, and the action answers 204 once the service call
            // completes without throwing.
            DeleteEndpointRequest request = new(webhookEndpointId);
            await _endpointManagementService.DeleteEndpointAsync(_currentContext.InitiatorContext, request, cancellationToken);
            return NoContent();
        }
    }
}
