namespace Morph.Server.Dto.V1.Admin.Mail;

/// <summary>
/// The settings every mail server type shares: the default recipients and the subject prefix.
/// </summary>
public sealed class CommonDto
{
    public string[] DefaultRecipients { get; set; }

    public string SubjectPrefix { get; set; }
}
