/*
 * Gets Azure AD access tokens through MSAL for a public client and keeps MSAL's user token cache
 * as an in-memory byte blob. Callers can export and restore that blob as Base64 through
 * MsalString. Cache hooks load the blob before each cache access and store it again after any
 * change. AuthenticateInteractiveAsync signs the user in, or a restored MsalString is used
 * instead, and GetAccessTokenAsync then gets tokens silently. A semaphore lets only one silent
 * request run at a time, and Dispose releases it.
 */
using Microsoft.Identity.Client;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.PowerBi
{
    public class AzureAuthenticator : IDisposable
    {
        private readonly IPublicClientApplication publicClientApplication;
        private readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1);
        private readonly string[] scopes;
        private byte[] msalDataBlob; // MSAL token cache data
        private bool disposed;

        public AzureAuthenticator(string clientId, string tenant, string[] scopes)
        {
            var app = PublicClientApplicationBuilder.Create(clientId)
                .WithAuthority(AzureCloudInstance.AzurePublic, tenant, true)
                .Build();
            app.UserTokenCache.SetBeforeAccess(BeforeAccessNotification);
            app.UserTokenCache.SetAfterAccess(AfterAccessNotification);
            publicClientApplication = app;

            this.scopes = scopes ?? throw new ArgumentNullException(nameof(scopes));
        }

        public string MsalString
        {
            // Returns an empty string when no cache blob is held.
            get => (msalDataBlob != null) ? Convert.ToBase64String(msalDataBlob) : string.Empty;
            // Blank input clears the blob; text that is not Base64 makes Convert.FromBase64String
            // throw.
            set => msalDataBlob = !string.IsNullOrWhiteSpace(value) ? Convert.FromBase64String(value) : null;
        }

        private void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            // shouldClearExistingCache is true, so the in-memory MSAL cache is replaced by the
            // stored blob.
            args.TokenCache.DeserializeMsalV3(msalDataBlob, true);
        }

        private void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // The blob is rewritten only when MSAL reports a change, so reads keep the same bytes.
            if (args.HasStateChanged)
            {
                msalDataBlob = args.TokenCache.SerializeMsalV3();
            }
        }

        /// <summary>
        /// Returns access token for a given scope.
        /// </summary>
        /// <exception cref="OperationCanceledException">If the operation was canceled.</exception>
        /// <exception cref="MsalException">On logon problems.</exception>
        public async Task<string> GetAccessTokenAsync(CancellationToken cancellationToken)
        {
            // With no blob there is nothing to use silently, so this fails at once with the
            // exception type MSAL raises when user interaction is needed.
            if (msalDataBlob == null)
            {
                throw new MsalUiRequiredException(MsalError.NoTokensFoundError, "MSAL authentication blob is empty.");
            }
            var app = publicClientApplication;
            // The wait is outside the try, so a cancelled wait never reaches the finally and never
            // releases a slot it did not take.
            await semaphoreSlim.WaitAsync(cancellationToken);
            try
            {
                // Uses the first cached account, or null when the cache has none.
                var account = (await app.GetAccountsAsync()).FirstOrDefault();
                var result = await app
                        .AcquireTokenSilent(scopes, account)
                        .ExecuteAsync(cancellationToken);
                return result.AccessToken;
            }
            catch (MsalUiRequiredException)
            {
                throw;
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Logs the user off and removes authentication credentials.
        /// </summary>
        internal async Task LogoffAsync()
        {
            try
            {
                var app = publicClientApplication;
                var accounts = await app.GetAccountsAsync();
                var firstAccount = accounts.FirstOrDefault();
                // Only the first cached account is removed; MSAL errors are rethrown as a general
                // Exception carrying the full exception text.
                await app.RemoveAsync(firstAccount);
            }
            catch (MsalException ex)
            {
                throw new Exception($"AzureAuthenticator.LogoffAsync:{Environment.NewLine}{ex}");
            }
        }

        /// <summary>
        /// Triggers interactive authentication.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The authentication result.</returns>
        public async Task<AuthenticationResult> AuthenticateInteractiveAsync(CancellationToken cancellationToken)
        {
            var app = publicClientApplication;
            var account = (await app.GetAccountsAsync()).FirstOrDefault();
            // The account is read before the blob is cleared, so it can still be passed to
            // WithAccount; if sign-in then fails, MsalString stays empty.
            MsalString = string.Empty;
            try
            {
                return await app.AcquireTokenInteractive(scopes)
                    .WithAccount(account)
                    .WithPrompt(Prompt.SelectAccount)
                    .ExecuteAsync(cancellationToken);
            }
            catch (MsalException ex)
            {
                // These two MSAL error codes become OperationCanceledException; every other MSAL
                // error is rethrown with its code and message.
                if (ex.ErrorCode == "authentication_canceled" || ex.ErrorCode == "user_null")
                {
                    throw new OperationCanceledException();
                }
                throw new Exception(ex.ErrorCode + " " + Environment.NewLine + ex.Message);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes later calls do nothing, so the semaphore is disposed once at
            // most.
            if (!disposed)
            {
                if (disposing)
                    semaphoreSlim.Dispose();

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
