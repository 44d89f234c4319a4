/*
 * Creates an OpenIdClient for a set of credentials and wires a ConfigurationManager to the
 * authority's discovery document. Incomplete credentials do not throw here: the
 * IdPNotConfiguredException from validation is wrapped in an UnconfiguredOpenIdClient, which is
 * returned instead.
 */
using System;
using System.Net.Http;
using Morph.DataDrivers.RestApi;
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.Interfaces.IdP;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Newtonsoft.Json;

namespace Morph.Server.BusinessLogic.Services.IdP.OpenId
{
    public class OpenIdClientFactory : BaseJsonApiClient, IOpenIdClientFactory
    {
        const string WellKnownPath = ".well-known/openid-configuration";

        private readonly IHttpClientFactory _httpClientFactory;

        public OpenIdClientFactory(IHttpClientFactory httpClientFactory) : base (httpClientFactory.CreateClient())
        {
            UriKind = UriKind.Absolute;
            _httpClientFactory = httpClientFactory;
        }

        public IOpenIdClient Create(IOpenIdCredentials credentials)
        {
            try
            {
                credentials.ValidateIsComplete();
            }
            catch (Exception e) when (e is IdPNotConfiguredException exp)
            {
                return new UnconfiguredOpenIdClient(exp);
            }

            var configurationManager = new ConfigurationManager<OpenIdConnectConfiguration>(
                metadataAddress: $"{credentials.AuthorityUrl.ToString().TrimEnd('/')}/{WellKnownPath}",
                configRetriever: new OpenIdConnectConfigurationRetriever(),
                docRetriever: new HttpDocumentRetriever {RequireHttps = !string.Equals(credentials.AuthorityUrl.Host, "localhost", StringComparison.OrdinalIgnoreCase)}
            );

            return new OpenIdClient(_httpClientFactory.CreateClient(), credentials, configurationManager);
        }

    }
}
