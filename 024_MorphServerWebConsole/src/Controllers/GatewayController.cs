/*
 * Lets administrators download a webhook gateway key pair as a file. Access is checked twice: the
 * class-level AdminAccess policy, then an explicit AdminAccessViaMonitor authorization inside the
 * action. The keystore's Export result is split with Either. Exported content is sent from memory
 * with its MIME type and file name. An export failure is logged and answered with a fixed "Error
 * occurred" text.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.Dto.V1.Admin.WebHookGateway;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers
{
    [AuthorizeAccessRoles(Policy = "AdminAccess")]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]

    public class GatewayController : WebController
    {
        private readonly IAuthorizationService _authorizationService;
        private readonly IWebhookGatewayKeystore _gatewayKeystore;
        private readonly ICurrentInitiatorContext _currentInitiatorContext;
        private readonly IEventBusPipe<GatewayController> _serviceEventHelper;

        public GatewayController(IAuthorizationService authorizationService, 
                                                    IWebhookGatewayKeystore gatewayKeystore,
                                                    ICurrentInitiatorContext currentInitiatorContext,
                                                    IEventBusPipe<GatewayController> serviceEventHelper)
        {
            _authorizationService = authorizationService;
            _gatewayKeystore = gatewayKeystore;
            _currentInitiatorContext = currentInitiatorContext;
            _serviceEventHelper = serviceEventHelper;
        }

        [HttpPost]
        [Route("gateway/configuration/exportKeyPair")]
        public async Task<IActionResult> ExportKeyPairAsync(ExportWebHookGatewayKeyPairRequestDto requestDto)
        {
            // A failed policy check returns a challenge before the keystore is touched.
            var (succeeded, _) = await _authorizationService.AuthorizeAsync(_currentInitiatorContext.InitiatorContext, Policy.AdminAccessViaMonitor);
            if (!succeeded)
            {
                return Challenge();
            }
            
            // Either runs the first function on a successful export and the second on a failure.
            return _gatewayKeystore
                            .Export(requestDto.KeyPairId)
                            .Either(
                                data =>
                                {
                                    var content = data.Content;
                                    // The exported bytes are wrapped in a memory stream and sent
                                    // as a file download with the MIME type and file name from the
                                    // export data.
                                    var stream = new MemoryStream(content);
                                    var response = File(stream, data.MimeType, data.FileName);
                                    // Content-Length is the exact byte count of the exported
                                    // content.
                                    Response.ContentLength = content.Length;

                                    // The cast gives both branches the same IActionResult type,
                                    // since one returns a file and the other text content.
                                    return response as IActionResult;
                                },
                                (Exception e) =>
                                {
                                    // The exception is only logged; the client gets the fixed
                                    // text, not the failure details.
                                    _serviceEventHelper.LogException(e, "Get key pair failed");
                                    return Content("Error occurred");
                                });
        }
    }
}
