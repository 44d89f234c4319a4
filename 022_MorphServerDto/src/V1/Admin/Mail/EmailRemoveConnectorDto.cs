namespace Morph.Server.Dto.V1.Admin.Mail;

/// <summary>
/// Removes the connector imported into the mail settings.
/// </summary>
public sealed class EmailRemoveConnectorDto
{
    public Guid ConnectorId { get; set; }
}
