namespace Morph.Server.Dto.V1.Admin.Mail;

/// <summary>
/// An Exchange server setting as submitted (Version: one of the names the available versions list gives); an empty
/// password keeps the stored one.
/// </summary>
public sealed class MsExchangeSettingUpdateRequestDto : ICanSetPassword
{
    public string ServiceUrl { get; set; }

    public string Version { get; set; }

    public string Account { get; set; }

    public string Password { get; set; }
}
