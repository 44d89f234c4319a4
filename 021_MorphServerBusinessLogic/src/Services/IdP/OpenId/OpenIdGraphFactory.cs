/*
 * Chooses the user and group directory implementation for an OpenID provider from its configured
 * graph type.
 */
using System;
using System.Net.Http;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.IdP.OpenId
{
    public class OpenIdGraphFactory : IOpenIdGraphFactory
    {
        readonly IHttpClientFactory _httpClientFactory;

        public OpenIdGraphFactory(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        public IOpenIdIdPGraph Create(
            OpenIdGraphType type,
            IdPIdDefinition idPDefinition,
            IOpenIdClient openIdClient,
            IOpenIdCredentials credentials)
        {
            // Only the KeycloakAdminApi case passes on the HTTP client factory, the OpenID client
            // and the credentials; the other two graphs get just the IdP definition. Any value
            // outside the three cases throws ArgumentOutOfRangeException.
            switch (type)
            {
                case OpenIdGraphType.BasicIdP:
                    return new KeycloakBasicIdPGraph(idPDefinition);
                case OpenIdGraphType.KeycloakAdminApi:
                    return new KeycloakRestIdPGraph(_httpClientFactory, idPDefinition, openIdClient, credentials);
                case OpenIdGraphType.Default:
                    return new DefaultIdPGraph(idPDefinition);

                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
