namespace Morph.Server.Dto.V1.WebAutomation.WebSpaces;

public enum WebSpaceDomainRestrictionModeDto
{
    PermitAny,
    Allowlist,
    Blocklist
}
