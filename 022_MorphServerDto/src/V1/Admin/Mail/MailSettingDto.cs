namespace Morph.Server.Dto.V1.Admin.Mail;

/// <summary>
/// The mail settings as the settings page shows them: the chosen server type and the stored settings of each type
/// (a type never configured is null); no password is sent back, only whether one is stored.
/// </summary>
public sealed class MailSettingDto
{
    public MailServerType MailServerType { get; set; }

    public CommonDto Common { get; set; } = new CommonDto();

    public SmtpSettingDto Smtp { get; set; }

    public MsExchangeSettingDto MsExchange { get; set; }

    public ImportedConnectorMailSettingsDto ImportedConnector { get; set; }
}
