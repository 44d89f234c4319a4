/*
 * Creates an IdP graph of the given OpenIdGraphType for one IdP definition, using the supplied
 * OpenID client and credentials.
 */
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.IdP.OpenId;

public interface IOpenIdGraphFactory
{
    IOpenIdIdPGraph Create(OpenIdGraphType type, IdPIdDefinition idPDefinition,
        IOpenIdClient openIdClient,
        IOpenIdCredentials credentials);
}
