namespace Morph.Server.FSLogic.Interfaces.IdP;

public enum OpenIdGraphType
{
    Standard,
    Azure,
    Default,
    BasicIdP,
    KeycloakAdminApi,
    NativeSharePoint
}
