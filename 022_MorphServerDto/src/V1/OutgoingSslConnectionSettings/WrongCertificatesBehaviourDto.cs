namespace Morph.Server.Dto.V1.OutgoingSslConnectionSettings;

public enum WrongCertificatesBehaviourDto
{
    Forbid,
    PermitAll,
    PermitAllowlistOnly
}
