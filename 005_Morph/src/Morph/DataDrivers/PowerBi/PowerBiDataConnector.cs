/*
 * Holds the credentials for reaching Power BI: a client id, a tenant and a renew token, all fixed
 * at construction and exposed read-only.
 */
using System;

namespace Morph.DataDrivers.PowerBi
{
    public class PowerBiDataConnector
    {
        /// <summary>
        /// Dataset read/write permission scope for the Power BI REST API, with the same value in
        /// every instance.
        /// </summary>
        public readonly string[] RequiredScopes = new[]
        {
            "https://analysis.windows.net/powerbi/api/Dataset.ReadWrite.All"
        };
        private readonly string _clientId;
        private readonly string _tenant;
        private readonly string _renewToken;

        public PowerBiDataConnector(string clientId, string tenant, string renewToken)
        {
            // Only the renew token is checked; clientId and tenant are kept as given, null or
            // blank included.
            if (string.IsNullOrWhiteSpace(renewToken))
                throw new ArgumentException(
                        "The argument should not be null or empty",
                        "renewToken");

            _clientId = clientId;
            _tenant = tenant;
            _renewToken = renewToken;
        }

        public string ClientId
        {
            get { return _clientId; }
        }

        public string Tenant
        {
            get { return _tenant; }
        }

        public string RenewToken
        {
            get { return _renewToken; }
        }
    } // PowerBiDataConnector
}
