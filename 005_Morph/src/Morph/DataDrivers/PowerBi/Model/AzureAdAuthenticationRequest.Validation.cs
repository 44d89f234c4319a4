using System;

namespace Morph.DataDrivers.Common.Azure.Model
{
    /// <summary>
    /// The pieces the authenticators call: a request made from a client and tenant, the tenant
    /// used when none is given, and the check made before any sign-in.
    /// </summary>
    public sealed partial class AzureAdAuthenticationRequest
    {
        /// <summary>
        /// The multi-tenant sign-in authority, used when the request names no tenant.
        /// </summary>
        public const string DefaultTenant = "common";

        public AzureAdAuthenticationRequest(string clientId, string tenant)
        {
            this.clientId = clientId;
            this.tenant = tenant;
        }

        /// <summary>
        /// A request without a client ID cannot be used to sign in; a missing tenant is allowed
        /// (the default tenant is used).
        /// </summary>
        public static void ValidateRequest(AzureAdAuthenticationRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            if (string.IsNullOrWhiteSpace(request.ClientId))
                throw new ArgumentException("The client ID of the application is not specified.", nameof(request));
        }
    }
}
