/*
 * Lets a caller holding a protection token retrieve webhook gateway messages and acknowledge them
 * through two POST actions. Each action splits its request DTO into a service model and link info
 * with its DTO builder. It then calls IWebHookGatewayMessagesService and maps the service response
 * back to a DTO. A WebhookEndpointNotFound from either action becomes a 404 carrying its message,
 * and other exceptions propagate.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.Dto.V1.WebHooks;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    [Route("api/v1/gateway/messages")]
    [ProtectionTokenRequired]
    public class WebHookMessagesApiController : BaseApiController
    {
        private readonly IWebHookGatewayMessagesService _gatewayMessagesService;

        public WebHookMessagesApiController(IWebHookGatewayMessagesService gatewayMessagesService)
        {
            _gatewayMessagesService = gatewayMessagesService;
        }

        [HttpPost("retrieve")]
        public async Task<IActionResult> GetMessagesAsync(
            [FromBody] WebHookGetMessagesRequestDto requestDto,
            System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                // ToModel returns a tuple, so the link info reaches the service as its own
                // argument next to the message query.
                var (model, linkInfo) = GatewayMessageDtoBuilder.ToModel(requestDto);
                var serverResponse = await _gatewayMessagesService.GetMessagesAsync(model, linkInfo, cancellationToken);

                var dto = GatewayMessageDtoBuilder.ToDto(serverResponse);
                return Ok(dto);
            }
            catch (WebhookEndpointNotFound ex)
            {
                return ErrorResponseBuilder.NotFound(ex.Message);
            }
        }

        [HttpPost("acknowledge")]
        public async Task<IActionResult> AcknowledgeMessagesAsync(
            [FromBody] WebHookAcknowledgeMessagesRequestDto requestDto,
            System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                // Acknowledgement follows the same split-call-map order as retrieval, with its own
                // builder for both directions.
                var (model, linkInfo) = GatewayAcknowledgmentDtoBuilder.ToModel(requestDto);
                var serverResponse =
                    await _gatewayMessagesService.AcknowledgeMessagesAsync(model, linkInfo, cancellationToken);

                var dto = GatewayAcknowledgmentDtoBuilder.ToDto(serverResponse);
                return Ok(dto);
            }
            catch (WebhookEndpointNotFound ex)
            {
                // The exception text becomes the 404 body, so its message is what the caller sees.
                return ErrorResponseBuilder.NotFound(ex.Message);
            }
        }
    }
}
