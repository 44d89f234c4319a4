/*
 * Builds the MSAL public client for Azure AD interactive sign-in from the client id and tenant
 * kept on the instance. Scopes and the optional state broker go to the base class, and TokenCache
 * reads the user cache through ClientApplication.Value.
 */
using Microsoft.Identity.Client;

namespace Morph.DataDrivers.Common.Azure
{
    /// <summary>
    /// Azure AD interactive authentication.
    /// </summary>
    /// <seealso cref="AzureAuthenticator{IPublicClientApplication}" />
    public partial class AzureInteractiveAuthenticator : AzureAuthenticator<IPublicClientApplication>
    {
        readonly string clientId;
        readonly string tenant;


        public AzureInteractiveAuthenticator(string clientId, string tenant,
            string[] scopes, AzureMutableStateBrokerBase mutableStateBroker = null)
            : base(mutableStateBroker, scopes)
        {
            this.clientId = clientId;
            this.tenant = tenant;
        }

        public string ClientId => clientId;
        public string Tenant => tenant;
        public ITokenCache TokenCache => ClientApplication.Value.UserTokenCache;

        /// <summary>
        /// The authority is the Azure public cloud for the given tenant with authority validation
        /// on, and sign-in redirects to the base's MicrosoftOAuthPage.
        /// </summary>
        protected override IPublicClientApplication CreateClientApplication() =>
            PublicClientApplicationBuilder.Create(ClientId)
                .WithAuthority(AzureCloudInstance.AzurePublic, Tenant, true)
                .WithRedirectUri(AzureAuthenticator.MicrosoftOAuthPage)
                .Build();
    }


}
