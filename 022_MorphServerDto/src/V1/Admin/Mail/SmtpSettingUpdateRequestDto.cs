namespace Morph.Server.Dto.V1.Admin.Mail;

/// <summary>
/// An SMTP server setting as submitted; an empty password keeps the stored one.
/// </summary>
public sealed class SmtpSettingUpdateRequestDto : ICanSetPassword
{
    public string Host { get; set; }

    public int Port { get; set; }

    public Encryption Encryption { get; set; }

    public string Account { get; set; }

    public string Domain { get; set; }

    public string Password { get; set; }

    public SendersEmailType SendersEmailType { get; set; }

    public string SenderEmailValue { get; set; }
}
