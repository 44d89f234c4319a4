using System;

namespace Morph.Server.FSLogic.Interfaces.IdP;

public interface IOpenIdCredentials : IOAuthCredentials
{
    Uri AuthorityUrl { get; }
    OpenIdGraphType GraphType { get; }
    PkceMethod PkceMethod { get; }
}
