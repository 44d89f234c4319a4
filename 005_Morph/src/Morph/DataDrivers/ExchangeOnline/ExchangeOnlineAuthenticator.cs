/*
 * Resolves Exchange Online sign-in settings for Azure AD. The interactive path fills in a missing
 * tenant and missing scopes with defaults, then hands them to the supplied interactive auth
 * feature. It returns that feature's output together with the tenant and scopes it actually used.
 * The connector paths build an authenticator from a stored connector, with the same defaults
 * applied, to revoke its token. Connection tests are delegated to a driver built from the
 * connector.
 */
#nullable enable
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Common.Azure;
using Morph.DataDrivers.Common.Azure.Model;

namespace Morph.DataDrivers.ExchangeOnline
{
    public class ExchangeOnlineAuthenticator
    {
        public static async Task<AzureAdAuthenticationResult> AuthenticateInteractiveAsync(AzureAdAuthenticationRequest request, IAzureInteractiveAuthFeature azureInteractiveAuthFeature, CancellationToken cancellationToken)
        {
            // Cancellation is checked before validation, so a cancelled call throws even when the
            // request is invalid.
            cancellationToken.ThrowIfCancellationRequested();
            AzureAdAuthenticationRequest.ValidateRequest(request);

            // These resolved values, not the raw request fields, are what go into the returned
            // result.
            var scopes = ScopesOrDefaults(request.Scopes);
            var tenant = TenantOrDefaults(request.Tenant);
            var result = await azureInteractiveAuthFeature.AuthenticateInteractiveAsync(
                request.ClientId,
                tenant,
                scopes,
                cancellationToken);

            // IssueDate comes from the local clock at the moment this result is built.
            return new AzureAdAuthenticationResult
            {
                MsalString = result.MsalString,
                AccessToken = result.AccessToken,
                UserPrincipalName = result.Username,
                ClientId = request.ClientId,
                Scopes = scopes,
                Tenant = tenant,
                IssueDate = DateTime.Now,
            };
        }

        public static async Task RevokeTokenAsync(ExchangeOnlineDataConnector connector)
        {
            // The using block disposes the authenticator even if revocation throws.
            using (var authenticator = BuildFrom(connector))
            {
                await authenticator.RevokeTokenAsync();
            }
        }
        public static AzureInteractiveAuthenticator BuildFrom(ExchangeOnlineDataConnector dataConnector)
        {
            if (dataConnector == null)
            {
                throw new ArgumentNullException(nameof(dataConnector));
            }

            var scopes = ScopesOrDefaults(dataConnector.Scopes);
            var tenant = TenantOrDefaults(dataConnector.Tenant);
            // The broker receives the connector itself, not a copy of its fields.
            var mutableStateBroker = new MsalMutableStateBroker(dataConnector);

            // MsalString is assigned after construction, from the connector's stored value.
            return new AzureInteractiveAuthenticator(dataConnector.ClientId, tenant, scopes, mutableStateBroker)
            {
                MsalString = dataConnector.MsalString,
            };
        }

        private static string TenantOrDefaults(string tenant)
        {
            // A null, empty or whitespace-only tenant such as "  " falls back to DefaultTenant.
            if(!string.IsNullOrWhiteSpace(tenant))
            {
                return tenant;
            }

            return AzureAdAuthenticationRequest.DefaultTenant;
        }

        private static string[] ScopesOrDefaults(string[] scopes)
        {
            // Null and zero-length arrays both get the two defaults, OpenId then
            // DefaultScopeOption; a non-empty array is returned as the same instance.
            if (scopes != null && scopes.Length != 0)
            {
                return scopes;
            }

            return [
                AzureAdAuthenticationRequest.OpenId,
                AzureAdAuthenticationRequest.DefaultScopeOption
            ];
        }


        public static async Task TestConnectionAsync(ExchangeOnlineDataConnector connector, CancellationToken token)
        {
            // The driver is disposed whether the test succeeds or throws.
            using(var driver = new ExchangeOnlineDriver(connector))
            {
                await driver.TestConnectionAsync(token);
            }
        }
    }
}
