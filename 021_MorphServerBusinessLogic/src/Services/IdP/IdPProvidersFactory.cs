/*
 * Turns stored identity-provider settings into working integrations. CreateCredentials reads the
 * provider type from the XML root and hands the document to the parser of the matching credentials
 * type. CreateProvider then picks an integration class by the runtime type of those credentials,
 * resolves its collaborators from the service provider at call time, and seeds it with the last
 * authentication result. Both methods throw ArgumentOutOfRangeException for a type they do not
 * map, and each CreateProvider call returns a new integration object.
 */
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.Authentication;
using Morph.Server.BusinessLogic.Authentication.Entra;
using Morph.Server.BusinessLogic.Clients.Graph;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.IdP.OpenId;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;
using System;
using System.Xml.Linq;

namespace Morph.Server.BusinessLogic.Services.IdP;

/// <summary>
/// Factory for creating and managing identity provider integration providers.
/// </summary>
public class IdPProvidersFactory : IIdPProvidersFactory
{
    /// <summary>
    /// The container is held rather than individual services, so on each call only the
    /// collaborators of the chosen provider type are resolved.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;

    public IdPProvidersFactory(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Creates an identity provider integration based on the provided credentials.
    /// </summary>
    /// <param name="credentials">The credentials of the registered IdP instance.</param>
    /// <param name="lastAuthResult">The last authentication result to determine default availability.</param>
    /// <returns>An <see cref="IConfigurableIdPIntegration"/>.</returns>
    public FSLogic.Interfaces.IdP.IConfigurableIdPIntegration CreateProvider(FSLogic.Interfaces.IdP.IIdPCredentials credentials, IdPAuthenticationResult? lastAuthResult = null)
    {
        // Callers may omit the result; the provider then starts from IdPAuthenticationResult.None,
        // so UpdateLastResult below always gets a value.
        lastAuthResult ??= IdPAuthenticationResult.None;

        // Type patterns are tried from top to bottom; the internal provider needs no services and
        // is built from its settings alone.
        IConfigurableIdPIntegration idP = credentials switch
        {
            // An idp provider of built-in types
            ActiveDirectoryConnectionSettings adcs => new ActiveDirectorySeamlessIdP(
                            _serviceProvider.GetRequiredService<IActiveDirectorySearchService>(), adcs),
            EntraCredentials teamsCredentials => new EntraIdP(
                            _serviceProvider.GetRequiredService<IEntraAuthenticator>(), _serviceProvider.GetRequiredService<IGraphClientFactory>(), teamsCredentials),
            OpenIdCredentials sso => new OpenIdIdP(_serviceProvider.GetRequiredService<IOpenIdClientFactory>(), _serviceProvider.GetRequiredService<IOpenIdGraphFactory>(), sso),
            IntIdPSettings intIdPSettings => new IntIdP(intIdPSettings),

            _ => throw new ArgumentOutOfRangeException(nameof(credentials), credentials.Type, "Unknown IdPType")
        };

        idP.UpdateLastResult(lastAuthResult);

        return idP;
    }

    public FSLogic.Interfaces.IdP.IIdPCredentials CreateCredentials(XDocument xml)
    {
        // The type read from the root element is compared with each known value in turn; for
        // example, an Entra type sends the whole document to EntraCredentials.FromXml.
        var idpType = IdPType.NewFromXml(xml.Root);
        if (idpType.Equals(IdPType.ADSeamless))
        {
            return ActiveDirectoryConnectionSettings.FromXml(xml);
        }
        if (idpType.Equals(IdPType.Entra))
        {
            return EntraCredentials.FromXml(xml);
        }
        if (idpType.Equals(IdPType.OpenId))
        {
            return OpenIdCredentials.FromXml(xml);
        }
        if (idpType.Equals(IdPType.IntIdPPwd))
        {
            return IntIdPSettings.FromXml(xml);
        }

        throw new ArgumentOutOfRangeException(nameof(xml), idpType, "Unknown IdPType");
    }
}
