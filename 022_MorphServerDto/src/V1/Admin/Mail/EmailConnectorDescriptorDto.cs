namespace Morph.Server.Dto.V1.Admin.Mail;

/// <summary>
/// A shared connector of a space that can send e-mail, offered for import into the mail settings.
/// </summary>
public sealed class EmailConnectorDescriptorDto
{
    public Guid? Id { get; set; }

    public string Name { get; set; }

    public bool IsAuthorized { get; set; }

    /// <summary>Whether the connector loses its authorization when it is copied out of the space (null: it has none).</summary>
    public bool? WillLoseAuthorization { get; set; }
}
