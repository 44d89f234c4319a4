/*
 * Exposes an admin HTTP API for webhook gateway endpoints: listing, reading, creating, renaming,
 * changing secret or authentication, clearing the queue, testing and deleting. Each action checks
 * ModelState and turns route values and bodies into request objects, either through
 * GatewayAdminDtoBuilder or direct constructors. It then calls IWebHookEndpointManagementService
 * and maps the outcome to a response through ToActionResult, Match or NoContent. The test action
 * is different: it loads the endpoint and itself POSTs the caller's body to the endpoint URL,
 * applying the endpoint's authentication. The injected service is the only state the actions
 * share.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.Dto.V1.Admin.WebHookGateway;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.WebConsole.Controllers.Api.V1.Admin
{
    [Route("api/v1/admin/gateway/endpoints")]
    [Authorize(Policy = "AdminAccess", AuthenticationSchemes = "apiSite")]
    public class WebHooksGatewayEndpointsAdminApiController : BaseApiController
    {
        private readonly IWebHookEndpointManagementService _endpointManagementService;

        public WebHooksGatewayEndpointsAdminApiController(IWebHookEndpointManagementService endpointManagementService)
        {
            _endpointManagementService = endpointManagementService;
        }

        [HttpGet]
        public async Task<IActionResult> GetEndpointsListAsync(CancellationToken cancellationToken)
        {
            // The list response carries both the endpoint values and the tenant quota, and each is
            // mapped with its own ToDto overload.
            var response = await _endpointManagementService.ListWebHookEndpointsAsync(cancellationToken);
            var dto = new WebHookEndpointsListDto
            {
                Values = response.Values.Select(GatewayAdminDtoBuilder.ToDto).ToArray(),
                TenantQuota = GatewayAdminDtoBuilder.ToDto(response.TenantQuota),
            };
            return Ok(dto);
        }

        [HttpGet("{webhookEndpointId}")]
        public async Task<IActionResult> GetWebhookEndpointAsync(
            [Required] string webhookEndpointId,
            CancellationToken cancellationToken)
        {
            var webhookEndpoint =
                await _endpointManagementService.TryGetWebHookEndpointByIdAsync(webhookEndpointId, cancellationToken);
            // A found endpoint gives 200 with its DTO, and a missing one gives a 404 with
            // "Endpoint not found". Both branches are typed ObjectResult so Match has a single
            // result type.
            return webhookEndpoint.Match<WebHookEndpoint, ObjectResult>(e =>
            {
                var response = GatewayAdminDtoBuilder.ToDto(e);
                return Ok(response);
            }, () => ErrorResponseBuilder.NotFound("Endpoint not found"));
        }

        [HttpPost]
        public async Task<IActionResult> CreateWebhookEndpointAsync(
            [FromBody] WebHookEndpointCreateRequestDto requestDto,
            CancellationToken cancellationToken)
        {
            // A missing body throws ArgumentNullException before model validation runs, so it does
            // not become a BadArguments response.
            if (requestDto is null) throw new ArgumentNullException(nameof(requestDto));
            if (!ModelState.IsValid)
            {
                return ErrorResponseBuilder.BadArguments(ModelState);
            }
            var request = GatewayAdminDtoBuilder.ToRequest(requestDto);
            var result = await _endpointManagementService.CreateEndpointAsync(request, cancellationToken);
            // The lambda builds only the success response. Any other outcome of the service call
            // is turned into a response inside ToActionResult.
            return result.ToActionResult(response => Ok(GatewayAdminDtoBuilder.ToDto(response)));
        }

        [HttpPost("{webhookEndpointId}/changeSecret")]
        public async Task<IActionResult> ChangeWebhookEndpointSecretAsync(
            [Required] string webhookEndpointId,
            CancellationToken cancellationToken)
        {
            // The only input checked here is the [Required] route id, because this action takes no
            // body.
            if (!ModelState.IsValid)
            {
                return ErrorResponseBuilder.BadArguments(ModelState);
            }
            var request = new ChangeEndpointSecretRequest(webhookEndpointId);
            var result = await _endpointManagementService.ChangeEndpointSecretAsync(request, cancellationToken);
            return result.ToActionResult(r => Ok(GatewayAdminDtoBuilder.ToDto(r)));
        }
        
        [HttpPost("{webhookEndpointId}/clearQueue")]
        public async Task<IActionResult> ClearWebhookEndpointQueueAsync(
            [Required] string webhookEndpointId,
            [FromBody] WebHookEndpointClearRequestDto requestDto,
            CancellationToken cancellationToken)
        {
            if (!ModelState.IsValid)
            {
                return ErrorResponseBuilder.BadArguments(ModelState);
            }
            // The secret from the body is passed with the id. The service call returns nothing
            // that is inspected, so the action answers 204 whenever the call completes without
            // throwing.
            var request = new ClearEndpointRequest(webhookEndpointId, requestDto.Secret);
            await _endpointManagementService.ClearEndpointQueueAsync(request, cancellationToken);
            return NoContent();
        }

        [HttpPost("{webhookEndpointId}/rename")]
        public async Task<IActionResult> RenameWebhookEndpointAsync(
            [Required]string webhookEndpointId,
            [FromBody]WebHookEndpointRenameRequestDto requestDto,
            CancellationToken cancellationToken)
        {
            if (requestDto is null) throw new ArgumentNullException(nameof(requestDto));
            if (!ModelState.IsValid)
            {
                return ErrorResponseBuilder.BadArguments(ModelState);
            }
            // This ToRequest overload combines the route id with the body, so the id is not read
            // from the DTO.
            var request = GatewayAdminDtoBuilder.ToRequest(webhookEndpointId, requestDto);
            var result = await _endpointManagementService.RenameEndpointAsync(request, cancellationToken);
            return result.ToActionResult(x => Ok(GatewayAdminDtoBuilder.ToDto(x)));
        }

        [HttpPost("{webhookEndpointId}/changeAuthentication")]
        public async Task<IActionResult> ChangeWebhookEndpointAuthenticationAsync(
            [Required]string webhookEndpointId,
            [FromBody]WebHookEndpointChangeAuthenticationRequestDto requestDto,
            CancellationToken cancellationToken)
        {
            if (requestDto is null) throw new ArgumentNullException(nameof(requestDto));
            if (!ModelState.IsValid)
            {
                return ErrorResponseBuilder.BadArguments(ModelState);
            }
            var request = GatewayAdminDtoBuilder.ToRequest(webhookEndpointId, requestDto);
            var result = await _endpointManagementService.ChangeEndpointAuthenticationAsync(request, cancellationToken);
            return result.ToActionResult(x => Ok(GatewayAdminDtoBuilder.ToDto(x)));
        }

        [HttpPost("{webhookEndpointId}/test")]
        public async Task<IActionResult> TestWebhookEndpointAsync(
            [Required]string webhookEndpointId,
            [FromBody]WebHookEndpointTestRequestDto requestDto,
            CancellationToken cancellationToken)
        {
            if (requestDto is null) throw new ArgumentNullException(nameof(requestDto));
            if (!ModelState.IsValid)
            {
                return ErrorResponseBuilder.BadArguments(ModelState);
            }
            // The endpoint is loaded first, so an unknown id yields a 404 without any outbound
            // HTTP call.
            var endpointOption = await _endpointManagementService.TryGetWebHookEndpointByIdAsync(webhookEndpointId, cancellationToken);
            
            //making the test request
            var objectResult = await endpointOption.MatchAsync<WebHookEndpoint, ObjectResult> (
                async endpoint =>
                {
                    // Every test call carries param=test; an authentication parameter may be
                    // appended later in the same list.
                    var queryParams = new List<KeyValuePair<string,string>>
                    {
                        new KeyValuePair<string, string>("param", "test"),
                    };
                    
                    //making request
                    using (var client = new HttpClient())
                    using (var content = new StringContent(requestDto.BodyContent, Encoding.UTF8, "application/json"))
                    {
                        // The endpoint's authentication decides where credentials go: nothing for
                        // none, a header for ByHeader, and a query pair for ByUrlParameter. Any
                        // other authentication kind throws NotSupportedException.
                        switch (endpoint.Authentication)
                        {
                            // The IsNone guard limits this case to the none kind; other kinds fall
                            // through to the subtype cases below.
                            case EndpointAuthentication none when none.IsNone:
                                break;
                            case EndpointAuthentication.ByHeader header:
                                // The header is added to the request headers, or to the content
                                // headers when its name is a content header name.
                                if (!client.DefaultRequestHeaders.TryAddWithoutValidation(header.headerName, header.headerValue))
                                    content.Headers.Add(header.headerName, header.headerValue);
                                break;
                            // The pair is appended to the same list as param=test, so it is
                            // escaped and joined with it.
                            case EndpointAuthentication.ByUrlParameter uri:
                                queryParams.Add(new KeyValuePair<string, string>(uri.parameterName, uri.parameterValue));
                                break;
                            default:
                                throw new NotSupportedException();
                        }
                        
                        //build query
                        var url = endpoint.Url;
                        // Keys and values are escaped separately, then joined with '&'. Example:
                        // param=test plus a parameter named key with value "a b" gives
                        // "param=test&key=a%20b".
                        var queryParametersString = string.Join("&", queryParams.Select(x => $"{Uri.EscapeDataString(x.Key)}={Uri.EscapeDataString(x.Value)}"));
                        // A URL that already has a query string is extended with '&', otherwise
                        // '?' starts one. Example: ".../hook?y=1" becomes
                        // ".../hook?y=1&param=test".
                        url = url.Contains("?") ? $"{url}&{queryParametersString}" : $"{url}?{queryParametersString}";

                        //making request
                        using (var result = await client.PostAsync(url, content, cancellationToken))
                        {
                            // A non-success status from the target throws HttpRequestException,
                            // which leaves the action instead of producing an Ok result.
                            result.EnsureSuccessStatusCode();
                            // The target's raw response body is returned to the caller unchanged
                            // as a string inside the test response DTO.
                            var responseContent = await result.Content.ReadAsStringAsync();
                            return Ok(new WebHookEndpointTestResponseDto
                            {
                                BodyContent = responseContent
                            });
                        }
                    }
                },
                () => Task.FromResult(ErrorResponseBuilder.NotFound("Endpoint not found")));
            // Either the 200 with the target's body or the 404 from the missing-endpoint branch.
            return objectResult;
        }
        
        [HttpDelete("{webhookEndpointId}")]
        public async Task<IActionResult> DeleteWebhookEndpointAsync(
            [Required]string webhookEndpointId,
            CancellationToken cancellationToken)
        {
            if (!ModelState.IsValid)
            {
                return ErrorResponseBuilder.BadArguments(ModelState);
            }
            var request = new DeleteEndpointRequest(webhookEndpointId);
            // The service call's outcome is not inspected, so the action answers 204 whenever the
            // call completes without throwing.
            await _endpointManagementService.DeleteEndpointAsync(request, cancellationToken);
            return NoContent();
        }
    }
}
