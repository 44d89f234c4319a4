namespace Morph.Server.Dto.V1.Admin.Mail;

/// <summary>
/// Imports a shared connector of a space into the mail settings.
/// </summary>
public sealed class EmailImportConnectorDto
{
    public string SpaceId { get; set; }

    public Guid ConnectorId { get; set; }
}
