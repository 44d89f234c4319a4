namespace Morph.Server.FSLogic.Interfaces.IdP;

public enum OpenIdGraphType
{
    Default,
    BasicIdP,
    KeycloakAdminApi,
    // The names other readers give the default graph (the one the graph factory makes of the id token's claims): the
    // credentials' own default, the fallback of their settings file, and that of the settings a client sends
    Standard = Default,
    Azure = Default,
    NativeSharePoint = Default
}
