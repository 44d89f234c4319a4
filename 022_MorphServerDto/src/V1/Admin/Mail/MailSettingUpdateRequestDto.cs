namespace Morph.Server.Dto.V1.Admin.Mail;

/// <summary>
/// The mail settings the settings page saves or tests: the chosen server type with its settings and the common ones.
/// </summary>
public sealed class MailSettingUpdateRequestDto
{
    public MailServerType MailServerType { get; set; }

    public CommonDto Common { get; set; }

    public SmtpSettingUpdateRequestDto Smtp { get; set; }

    public MsExchangeSettingUpdateRequestDto MsExchange { get; set; }

    public ImportedConnectorMailSettingsDto ImportedConnector { get; set; }
}
