namespace Morph.Server.Dto.V1.Admin.Mail;

/// <summary>
/// The connector imported from a space to send e-mail through: its id (null when none is chosen), name, note and
/// when it was imported.
/// </summary>
public sealed class ImportedConnectorMailSettingsDto
{
    public Guid? ConnectorId { get; set; }

    public string ConnectorName { get; set; }

    public string ConnectorNote { get; set; }

    public string ImportedOn { get; set; }
}
