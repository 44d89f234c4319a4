namespace Morph.Server.Dto.V1.Admin.Mail;

/// <summary>
/// A stored Exchange server setting as shown; HasPassword tells whether a password is stored.
/// </summary>
public sealed class MsExchangeSettingDto
{
    public string ServiceUrl { get; set; }

    public string Version { get; set; }

    public string Account { get; set; }

    public bool HasPassword { get; set; }
}
