/*
 * Holds the client ID, tenant and scopes of an Azure AD sign-in request as settable properties.
 * They start as empty strings and an empty array rather than null, but the setters accept null.
 */
using System.Runtime.CompilerServices;

namespace Morph.DataDrivers.Common.Azure.Model
{
    public sealed partial class AzureAdAuthenticationRequest
    {
        private string clientId = string.Empty;
        private string tenant = string.Empty;
        private string[] scopes = new string[0];

        public AzureAdAuthenticationRequest()
        {
        }

        public string ClientId
        {
            get => clientId;
            set => clientId = value;
        }

        public string Tenant
        {
            get => tenant;
            set => tenant = value;
        }

        public string[] Scopes
        {
            get => scopes;
            set => scopes = value;
        }
    }
}
