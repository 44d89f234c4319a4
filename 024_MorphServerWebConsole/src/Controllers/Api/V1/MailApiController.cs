using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.Dto.V1.Admin.Mail;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.Mail;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.WebConsole.Controllers.Api.V1;

/// <summary>
///   Controller for managing admin side mail settings
/// </summary>
[Route("api/v1/admin/mail")]
[AuthorizeAccessRoles(Policy = "AdminAccess")]
public class MailApiController : BaseApiController
{
    /// <summary>
    ///   Mail api controller admin side default ctor.
    /// </summary>
    public MailApiController()
    {
    }

    /// <summary>
    ///   Gets mail settings.
    /// </summary>
    [AllowNoLicenceAccess]
    [HttpGet("settings")]
    public async Task<IActionResult> GetSettings([FromServices] IEmailSendingSettingsResolver emailSendingSettingsResolver, [FromServices] ISpacelessConnectorManager spacelessConnectorManager, CancellationToken cancellationToken)
    {
        var emailSendingSettings = emailSendingSettingsResolver.EmailSendingSettings;
        var mailSettingsDto =
            await MailSettingDtoBuilder.ToDtoAsync(emailSendingSettings, spacelessConnectorManager, cancellationToken);
        return Ok(mailSettingsDto);
    }

    /// <summary>
    ///   Saves mail settings.
    /// </summary>
    /// <param name="settingsManager">Settings manager instance.</param>
    /// <param name="connectorManager">Connector manager instance.</param>
    /// <param name="requestDto">Mail setting update request Dto instance.</param>
    /// <param name="token">Cancellation token instance.</param>
    [HttpPut("settings")]
    public async Task<IActionResult> SaveSettings([FromServices] ISettingsManager settingsManager, [FromServices] ISpacelessConnectorManager connectorManager, [FromBody] MailSettingUpdateRequestDto requestDto, CancellationToken token, CancellationToken cancellationToken)
    {
        var request = await MailSettingDtoBuilder.GetFromRequest(requestDto, settingsManager.CurrentSettings.EmailSendingSettings, connectorManager, cancellationToken);
        var mailSettingsDto = await MailSettingDtoBuilder.ToDtoAsync(settingsManager.Update(request), connectorManager, token);
        return Ok(mailSettingsDto);
    }

    /// <summary>
    ///   Sends the mail message for testing connection.
    /// </summary>
    /// <param name="emailSender">Email sender instance.</param>
    /// <param name="connectorManager">Connector manager instance.</param>
    /// <param name="requestDto">Mail setting update request Dto instance.</param>
    /// <param name="token">Cancellation token instance.</param>
    [HttpPost("sendTestMessage")]
    public async Task<IActionResult> SendTestMessage([FromServices] IEmailSender emailSender, [FromServices] IEmailSendingSettingsResolver emailSendingSettingsResolver, [FromServices] ISpacelessConnectorManager connectorManager, [FromBody] MailSettingUpdateRequestDto requestDto, CancellationToken token)
    {
        var settings = await MailSettingDtoBuilder.GetFromRequest(requestDto, emailSendingSettingsResolver.EmailSendingSettings, connectorManager, token);

        var email = new Email
        {
            Subject = "Test successful",
            Html = "<b>This message was sent by TordaNix Hub.</b>"
        };

        await emailSender.SendDirect(email, settings.ProviderConfig, settings.Common);

        return NoContent();
    }

    /// <summary>
    /// Get list of available MS Exchange versions
    /// 
    /// These versions are supposed to be placed in 'provider.version' setting 
    /// </summary>
    [HttpGet("msexchange/availableVersions")]
    [AllowNoLicenceAccess]
    public IActionResult GetAvailableVersions()
    {
        var data = new AvailableMsExchangeVersionsListDto
        {
            Values = Microsoft.Exchange.WebServices.Data.ExchangeVersion.GetValues(typeof(Microsoft.Exchange.WebServices.Data.ExchangeVersion)).Cast<Microsoft.Exchange.WebServices.Data.ExchangeVersion>()
                .Select(x => x.ToString())
                .Where(x => x.StartsWith("Exch"))
                .OrderBy(x => x).ToArray()
        };
        return Ok(data);
    }
}
