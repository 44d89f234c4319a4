/*
 * Sets up Microsoft Entra ID sign-in for the email engine by wrapping `AzureAuthenticator`.
 * Callers can build an authenticator from an Exchange Online connector, revoke that connector's
 * account token, or run an interactive sign-in that returns an `AzureAdAuthenticationResult`. The
 * async methods are written with Ply's `runAsTask` and `tryFinally` primitives, so each
 * authenticator a method creates is disposed whether the work succeeds or throws. In F# interop,
 * `Unit` is represented as null, which is why the finally lambdas return null.
 */
using Microsoft.FSharp.Core;
using Microsoft.Identity.Client;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Common.Azure;
using Morph.DataDrivers.Common.Azure.Model;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ply;
using Morph.DataDrivers.Common.Azure.Exceptions;
using static Ply.TplPrimitives;

namespace Morph.Engine.Email
{
    /// <summary>
    /// Authenticate on Microsoft Entra ID 
    /// </summary>
    public static partial class ExchangeOnlineAuthenticator 
    {
        /// <summary>
        /// Reads `Constants.Scopes` on every access, so the authenticator and the result built from
        /// it both report the same scope array.
        /// </summary>
        internal static string[] Scopes => Constants.Scopes;

        /// <summary>
        /// Turns null, empty or whitespace-only tenants into "" and returns any other value
        /// unchanged; for example, "   " becomes "".
        /// </summary>
        internal static string GetTenant(string tenant)
        {
            if (string.IsNullOrWhiteSpace(tenant))
            {
                return "";
            }

            return tenant;
        }
        
        /// <summary>
        /// Build the <see cref="AzureAuthenticator"/> from the <see cref="ExchangeOnlineDataConnector"/>
        /// </summary>
        public static AzureAuthenticator BuildFrom(ExchangeOnlineDataConnector exchangeOnlineConnector)
        {
            // Rejects a null connector before any of its properties are read.
            if (exchangeOnlineConnector == null)
            {
                throw new ArgumentNullException(nameof(exchangeOnlineConnector));
            }

            var tenant = GetTenant(exchangeOnlineConnector.Tenant);

            var authenticator = new
                     AzureAuthenticator(exchangeOnlineConnector.ClientId, tenant, Scopes);

            // `MsalString` is set after construction, so the new authenticator starts with the
            // connector's stored MSAL data rather than an empty state.
            authenticator.MsalString = exchangeOnlineConnector.MsalString;
            return authenticator;
        }


        /// <summary>
        /// Revoke the token of the account of the connector
        /// </summary>
        public static Task<Unit> RevokeTokenAsync(
                                     ExchangeOnlineDataConnector connector)
            => runAsTask(FuncConvert.FromFunc<Unit, Ply.Ply<Unit>>(unit =>
            {
                // The authenticator is built inside the lambda, so it is created when `runAsTask`
                // starts the work, and the `tryFinally` finally branch disposes it even if
                // revocation fails.
                var disposable = BuildFrom(connector);
                return tryFinally(
                           FuncConvert.FromFunc<Unit, Ply.Ply<Unit>>(_ => RevokeAccountAsync(disposable)),
                           FuncConvert.FromFunc<Unit, Unit>(_ =>
                           {
                               disposable?.Dispose();
                               return null;
                           })
                       );
            }));



        /// <summary>
        /// Builds the caller's result from the token response. It takes `MsalString` from the
        /// authenticator and the token and user name from the MSAL result, and stamps `IssueDate`
        /// in local time. The value is wrapped in an already-completed Ply.
        /// </summary>
        private static Func<AzureAdAuthenticationRequest, string, 
                                    AzureAuthenticator, AuthenticationResult, 
                                                    Ply.Ply<AzureAdAuthenticationResult>> 
                                                          MapToOutput =
            (request, tenant, authenticator, r) =>
            {
                var output = new AzureAdAuthenticationResult
                {
                    MsalString = authenticator.MsalString,
                    AccessToken = r.AccessToken,
                    UserPrincipalName = r.Account.Username,
                    ClientId = request.ClientId,
                    Scopes = Scopes,
                    Tenant = tenant,
                    IssueDate = DateTime.Now
                };

                return new Ply.Ply<AzureAdAuthenticationResult>(output);
            };



        /// <summary>
        /// Authenticate on Microsoft Entra ID. Returns an authentication.
        /// User will be prompted to give credentials
        /// </summary>
        public static Task<AzureAdAuthenticationResult>
            AuthenticateInteractiveAsync(AzureAdAuthenticationRequest request,
                                                    CancellationToken cancellationToken)
        => runAsTask(FuncConvert.FromFunc<Unit, Ply.Ply<AzureAdAuthenticationResult>>(unit =>
        {
            // Cancellation is checked before validation, so a request cancelled up front creates
            // no authenticator.
            cancellationToken.ThrowIfCancellationRequested();

            AzureAdAuthenticationRequest.ValidateRequest(request);

            var tenant = GetTenant(request.Tenant);

            // Created before the `tryFinally`, so if this constructor throws there is nothing to
            // dispose.
            var disposable = new AzureAuthenticator(request.ClientId, 
                                         tenant, Scopes);

            return tryFinally(
                FuncConvert.FromFunc<Unit, Ply.Ply<AzureAdAuthenticationResult>>(_ =>
                {
                    // The client configuration built here with the cancellation token is what the
                    // interactive token request runs against.
                    var config = disposable.InitializeClient(cancellationToken);

                    var awt = disposable.AcquireTokenInteractiveAsync(config)
                                        .GetAwaiter();

                    return GetResultFromTaskInCorrectContext(awt)
                                        .Select
                           (
                            r =>
                            {
                                // Mapping runs inside the try body, so the authenticator's
                                // `MsalString` is read before the finally branch disposes it.
                                return MapToOutput(request, tenant, 
                                                        disposable, r);
                            }
                          );
                }),
                FuncConvert.FromFunc<Unit, Unit>(_ =>
                {
                    // Runs after the mapped result is produced, or after any failure in the try
                    // body.
                    disposable?.Dispose();
                    return null;
                }));
        }));



        /// <summary>
        /// Authenticate on Microsoft Entra ID from a client id and a tenant.
        /// User will be prompted to give credentials
        /// </summary>
        public static Task<AzureAdAuthenticationResult>
            AuthenticateInteractiveAsyncTemp(string clientId, 
                                     string tenant,
                                     CancellationToken cancellationToken)
        => runAsTask(FuncConvert.FromFunc<Unit, Ply.Ply<AzureAdAuthenticationResult>>(unit => 
        { 
            // Packs the raw client id and tenant into a request, so validation and tenant
            // normalization happen in `AuthenticateInteractiveAsync`.
            var awt = 
                   AuthenticateInteractiveAsync(
                       new AzureAdAuthenticationRequest(clientId, tenant),
                        cancellationToken)
                 .GetAwaiter();

            return GetResultFromTaskInCorrectContext(awt);
        }));
    }

}
