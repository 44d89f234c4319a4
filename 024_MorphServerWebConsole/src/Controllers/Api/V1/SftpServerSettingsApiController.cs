/*
 * Serves the admin endpoints under api/v1/admin/sftpserver for turning the SFTP server on and off,
 * reading and saving its settings, and generating a new host key. Enable and disable don't call a
 * service directly. They publish awaitable requests, carrying the initiator context and
 * cancellation token, through the event bus pipe and wait for the operation's result data.
 * Settings go through ISftpSettingsService, and a save is followed by a fresh read so that the
 * response shows the settings as stored.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Model.SftpServer;
using Morph.Server.BusinessLogic.Services.SftpServer;
using Morph.Server.Dto.V1.Admin.SftpServer;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    [Route("api/v1/admin/sftpserver")]
    [AuthorizeAccessRoles(Policy = AccessPolicies.AdminAccess)]
    [ServiceFilter(typeof(RequireInitiatorContextAttribute))]
    public class SftpServerSettingsApiController : BaseApiController
    {
        private readonly ISftpServerService _sftpServerService;
        private readonly ISftpSettingsService _sftpSettingsService;
        private readonly ICurrentInitiatorContext _currentInitiatorContext;
        /// <summary>
        /// The pipe is typed by this controller, and its AwaitEvent completes with the operation
        /// result that enable and disable return.
        /// </summary>
        private readonly IEventBusPipe<SftpServerSettingsApiController> _eventBusPipe;

        public SftpServerSettingsApiController(ISftpServerService sftpServerService, ISftpSettingsService sftpSettingsService
            , ICurrentInitiatorContext currentInitiatorContext
            , IEventBusPipe<SftpServerSettingsApiController> eventBusPipe)
        {
            _sftpServerService = sftpServerService;
            _sftpSettingsService = sftpSettingsService;
            _currentInitiatorContext = currentInitiatorContext;
            _eventBusPipe = eventBusPipe;
        }
        
        [AllowNoLicenceAccess]
        [HttpPut("enable")]
        public async Task<IActionResult> EnableServer(CancellationToken cancellationToken)
        {
            // The action awaits the turn-on request's completion, so the returned settings DTO
            // reflects the state after the switch.
            var operationResult = await _eventBusPipe.AwaitEvent(new TurnOnSftpServerAwaitableRequest(_currentInitiatorContext.InitiatorContext, cancellationToken));
            return Ok(SftpServerSettingsDtoBuilder.ToDto(operationResult.Data));
        }
        
        [AllowNoLicenceAccess]
        [HttpPut("disable")]
        public async Task<IActionResult> DisableServer(CancellationToken cancellationToken)
        {
            // Same flow as enable, with a turn-off request.
            var operationResult = await _eventBusPipe.AwaitEvent(new TurnOffSftpServerAwaitableRequest(_currentInitiatorContext.InitiatorContext, cancellationToken));
            return Ok(SftpServerSettingsDtoBuilder.ToDto(operationResult.Data));
        }

        [AllowNoLicenceAccess]
        [HttpGet("settings")]
        public async Task<IActionResult> GetSettings(CancellationToken cancellationToken)
        {
            // The page data is fetched with the request's cancellation token and converted to a
            // DTO.
            var settings = SftpServerSettingsDtoBuilder.ToDto(await _sftpSettingsService.GetSettingsPageData(cancellationToken));
            return Ok(settings);
        }

        [HttpPut("settings")]
        public async Task<IActionResult> SaveSettings([FromBody] SaveSftpServerSettingsRequestDto requestDto, CancellationToken cancellationToken)
        {
            // The request is mapped to a settings model, saved, and then read back through
            // GetSettingsPageData. The response therefore comes from the stored data rather than
            // echoing the request.
            var newSettings = SftpServerSettingsDtoBuilder.FromRequest(requestDto);
            await _sftpSettingsService.SaveSettings(newSettings, cancellationToken);
            var savedSettings = SftpServerSettingsDtoBuilder.ToDto(await _sftpSettingsService.GetSettingsPageData(cancellationToken));
            
            return Ok(savedSettings);
        }

        [HttpPost("hostKey")]
        public IActionResult GenerateHostKey()
        {
            // Returns a newly generated host key as a DTO; this action doesn't call SaveSettings.
            var newHostKey = SftpServerSettingsDtoBuilder.ToDto(_sftpSettingsService.GenerateNewHostKey());
            return Ok(newHostKey);
        }
    }
}
