namespace Morph.Server.Dto.V1.Admin.Mail;

/// <summary>
/// The mail server the server sends its e-mail through, as the mail settings page chooses it.
/// </summary>
public enum MailServerType
{
    None = 0,
    Smtp = 1,
    MsExchange = 2,
    ImportedConnector = 3
}
