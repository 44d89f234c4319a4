namespace Morph.Server.Dto.V1.Admin.Mail;

/// <summary>
/// A stored SMTP server setting as shown; HasPassword tells whether a password is stored.
/// </summary>
public sealed class SmtpSettingDto
{
    public string Host { get; set; }

    public int Port { get; set; }

    public Encryption Encryption { get; set; }

    public string Account { get; set; }

    public string Domain { get; set; }

    public bool HasPassword { get; set; }

    public SendersEmailType SendersEmailType { get; set; }

    public string SenderEmailValue { get; set; }
}
