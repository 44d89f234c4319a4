namespace Morph.Server.FSLogic.Interfaces.IdP;

public enum PkceMethod
{
    None,
    Plain,
    S256
}
