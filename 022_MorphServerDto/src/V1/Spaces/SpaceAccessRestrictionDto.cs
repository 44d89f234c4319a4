namespace Morph.Server.Dto.V1.Spaces;

public enum SpaceAccessRestrictionDto
{
    None,
    BasicPassword,
    WindowsAuthentication,
    Password,
    Anonymous,
    ActiveDirectory,
    EveryoneWithLink
}
