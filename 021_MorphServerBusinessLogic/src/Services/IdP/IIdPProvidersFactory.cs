/*
 * Builds IdP credentials from an XML document, and creates a configurable IdP integration from
 * credentials, optionally with a last authentication result.
 */
using System.Xml.Linq;
using Morph.Server.FSLogic.Interfaces.IdP;

namespace Morph.Server.BusinessLogic.Services.IdP;

public interface IIdPProvidersFactory
{
    IConfigurableIdPIntegration CreateProvider(IIdPCredentials credentials, IdPAuthenticationResult lastAuthResult = null);
    IIdPCredentials CreateCredentials(XDocument xml);
}
