namespace Morph.Server.Dto.V1.Admin.Mail;

/// <summary>
/// An imported connector: whether the import dropped its authorization, or it must be authorized again by hand.
/// </summary>
public sealed class EmailImportConnectorSuccessDto
{
    public bool WasDeauthorized { get; set; }

    public bool NeedsManualReauth { get; set; }
}
