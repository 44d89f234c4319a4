/*
 * Builds MSAL-based interactive authenticators for Exchange Online mail access and packages their
 * sign-in outcome. Both entry paths pass the tenant through ResolveTenant and request the shared
 * Scopes array. BuildFrom starts from a stored connector, copying its client ID, tenant and MSAL
 * string, and RevokeTokenAsync uses it to revoke the connector's token.
 * AuthenticateInteractiveAsync starts from a validated request, runs the interactive sign-in and
 * hands the outcome to BuildAuthenticationResult.
 */
using Microsoft.FSharp.Core;
using Microsoft.Identity.Client;
using Morph;
using Morph.Utilities;
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Common.Azure;
using Morph.DataDrivers.Common.Azure.Model;

namespace Morph.Engine.Email.Exchange
{
    public static partial class ExchangeOnlineAuthenticator
    {
        // https://learn.microsoft.com/en-us/exchange/client-developer/legacy-protocols/how-to-authenticate-an-imap-pop-smtp-application-by-using-oauth
        internal static string[] Scopes { get; } =
            new[]
            {
                // Exchange Online IMAP/POP3/SMTP OAuth2 SASL
                "https://outlook.office365.com/IMAP.AccessAsUser.All",
                "https://outlook.office365.com/POP.AccessAsUser.All",
                "https://outlook.office365.com/SMTP.Send",
                "https://outlook.office365.com/full_access_as_user"
            };

        /// <summary>
        /// Returns the tenant unchanged unless it is null, empty or whitespace-only, in which case
        /// Tenants.o365common is used, so a missing tenant never reaches the authenticator.
        /// </summary>
        internal static string ResolveTenant(string tenant)
        {
            if (string.IsNullOrWhiteSpace(tenant))
            {
                return Tenants.o365common;
            }
            return tenant;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null connector; otherwise it creates an authenticator
        /// backed by a state broker that wraps the same connector, then seeds its MsalString from
        /// the connector. The caller owns the returned authenticator and must dispose it.
        /// </summary>
        public static AzureInteractiveAuthenticator BuildFrom(ExchangeOnlineDataConnector exchangeOnlineConnector)
        {
            if (exchangeOnlineConnector is null)
            {
                throw new ArgumentNullException(nameof(exchangeOnlineConnector));
            }

            var tenant = ResolveTenant(exchangeOnlineConnector.Tenant);
            var stateBroker = new MsalMutableStateBroker(exchangeOnlineConnector);

            var authenticator =
                new AzureInteractiveAuthenticator(
                    exchangeOnlineConnector.ClientId,
                    tenant,
                    Scopes,
                    stateBroker);

            authenticator.MsalString = exchangeOnlineConnector.MsalString;
            return authenticator;
        }

        /// <summary>
        /// Disposes the authenticator once RevokeToken completes, then returns null, which is the
        /// runtime value of F# unit.
        /// </summary>
        public static async Task<Unit> RevokeTokenAsync(ExchangeOnlineDataConnector connector)
        {
            using (var authenticator = BuildFrom(connector))
            {
                await RevokeToken(authenticator);
            }
            return null;
        }

        /// <summary>
        /// UserPrincipalName comes from the account's Username. IssueDate is the local clock at
        /// build time, and Scopes is the shared requested array rather than anything returned by
        /// the sign-in.
        /// </summary>
        internal static AzureAdAuthenticationResult BuildAuthenticationResult(
            AzureAdAuthenticationRequest request,
            string tenant,
            AzureInteractiveAuthenticator authenticator,
            AuthenticationResult authenticationResult)
        {
            var result = new AzureAdAuthenticationResult();
            result.MsalString = authenticator.MsalString;
            result.AccessToken = authenticationResult.AccessToken;
            result.UserPrincipalName = authenticationResult.Account.Username;
            result.ClientId = request.ClientId;
            result.Scopes = Scopes;
            result.Tenant = tenant;
            result.IssueDate = DateTime.Now;
            return result;
        }

        public static async Task<AzureAdAuthenticationResult> AuthenticateInteractiveAsync(
            AzureAdAuthenticationRequest request,
            CancellationToken cancellationToken)
        {
            // Stops before validation or any sign-in if cancellation was already requested.
            cancellationToken.ThrowIfCancellationRequested();
            AzureAdAuthenticationRequest.ValidateRequest(request);
            var tenant = ResolveTenant(request.Tenant);

            // No state broker is passed here, unlike BuildFrom. The result is built inside the
            // using block, so MsalString is read before the authenticator is disposed.
            using (var authenticator = new AzureInteractiveAuthenticator(request.ClientId, tenant, Scopes, null))
            {
                var authenticationResult = await authenticator.AuthenticateInteractiveAsync();
                return BuildAuthenticationResult(request, tenant, authenticator, authenticationResult);
            }
        }
    }
}
