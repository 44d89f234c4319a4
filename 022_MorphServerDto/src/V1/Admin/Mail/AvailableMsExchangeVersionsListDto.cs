namespace Morph.Server.Dto.V1.Admin.Mail;

/// <summary>
/// The Exchange versions a setting may name.
/// </summary>
public sealed class AvailableMsExchangeVersionsListDto
{
    public string[] Values { get; set; }
}
