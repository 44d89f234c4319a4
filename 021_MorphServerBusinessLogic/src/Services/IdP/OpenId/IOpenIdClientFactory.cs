/*
 * Creates an OpenID client for one set of OpenID credentials.
 */
using Morph.Server.FSLogic.Interfaces.IdP;

namespace Morph.Server.BusinessLogic.Services.IdP.OpenId;

public interface IOpenIdClientFactory
{
    IOpenIdClient Create(IOpenIdCredentials credentials);
}
