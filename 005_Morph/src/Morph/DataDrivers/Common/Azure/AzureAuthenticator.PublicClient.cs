/*
 * Authenticates against Azure AD as an MSAL public client, keeping the token cache as a serialized
 * byte array that the cache hooks load before and save after each cache access. A broker object is
 * asked first for a stored access token and for the most recent cache blob, and is told about new
 * blobs and tokens. GetAccessTokenAsync and RevokeTokenAsync run one at a time behind a
 * single-slot semaphore, while AuthenticateInteractiveAsync empties the cache and prompts the
 * user. Dispose releases only the semaphore.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Identity.Client;

namespace Morph.DataDrivers.Common.Azure
{
    public partial class AzureAuthenticator : IDisposable
    {
        private readonly IPublicClientApplication application;
        /// <summary>
        /// With a count of one this works as an async lock, so token fetches and revokes never
        /// overlap.
        /// </summary>
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1);
        /// <summary>
        /// MSAL v3 cache blob; null stands for an empty cache.
        /// </summary>
        private byte[] msalData;
        private readonly string[] scopes;
        private readonly AzureMutableStateBrokerBase mutableStateBroker;
        private bool disposed;

        public AzureAuthenticator(string clientId, string tenant, string[] scopes, AzureMutableStateBrokerBase mutableStateBroker = null)
        {
            application = PublicClientApplicationBuilder
                .Create(clientId)
                .WithAuthority(AzureCloudInstance.AzurePublic, tenant)
                .WithRedirectUri("http://localhost")
                .Build();
            // These hooks make msalData the only place the cache lives between calls.
            application.UserTokenCache.SetBeforeAccess(BeforeAccessNotification);
            application.UserTokenCache.SetAfterAccess(AfterAccessNotification);

            this.scopes = scopes ?? throw new ArgumentNullException(nameof(scopes));
            this.mutableStateBroker = mutableStateBroker ?? new VerboseStateBroker(); // Just doing nothing by default
        }

        #region Azure stuff
        public string MsalString
        {
            get
            {
                if (msalData == null)
                    return string.Empty;
                return Convert.ToBase64String(msalData);
            }
            // Null, empty or whitespace clears the cache to null, which the getter turns back into
            // an empty string; text that is not valid Base64 throws a FormatException.
            set { msalData = !string.IsNullOrWhiteSpace(value) ? Convert.FromBase64String(value) : null; }
        }

        /// <summary>
        /// Passing true clears whatever the cache held, so it always mirrors msalData exactly.
        /// </summary>
        private void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            // DeserializeMsalV3 to deserialize the cache to be accessed in the current call
            args.TokenCache.DeserializeMsalV3(msalData, true);
        }

        private void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // if the access operation resulted in a cache update
            if (args.HasStateChanged)
            {
                // read the updated cache blob and serializes it to msalData
                msalData = args.TokenCache.SerializeMsalV3();
                // The hook is synchronous, so the broker's task is not awaited and this method
                // returns before the broker finishes.
                mutableStateBroker.SetRecentMsalAsync(msalData, CancellationToken.None);
            }
        }

        public async Task<string> GetAccessTokenAsync(CancellationToken cancellationToken)
        {
            await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // A non-empty token from the broker ends the call without touching MSAL.
                var transientAccessToken = await mutableStateBroker.GetAccessTokenAsync(true, null, cancellationToken);
                if (!string.IsNullOrEmpty(transientAccessToken))
                    return transientAccessToken;

                try
                {
                    // The broker may swap in a newer blob, which the before-access hook then
                    // loads. A null result raises a plain Exception that the
                    // MsalUiRequiredException handler below does not catch.
                    msalData = await mutableStateBroker.GetRecentMsal(msalData, true, cancellationToken);
                    if (msalData == null)
                        throw new Exception("Authentication token is invalid!\nPlease clear the token cache and try again.");
                    var accessToken = await AcquireTokenSilentAsync(application, cancellationToken);
                    await mutableStateBroker.SetAccessTokenAsync(accessToken, true, cancellationToken);
                    return accessToken;
                }
                catch (MsalUiRequiredException)
                {
                    // Asks the broker again with false and retries once; a second
                    // MsalUiRequiredException reaches the caller, and a null blob is not checked
                    // here.
                    msalData = await mutableStateBroker.GetRecentMsal(msalData, false, cancellationToken);
                    var accessToken = await AcquireTokenSilentAsync(application, cancellationToken);
                    await mutableStateBroker.SetAccessTokenAsync(accessToken, true, cancellationToken);
                    return accessToken;
                }
            }
            finally
            {
                semaphore.Release();
            }
        }

        /// <summary>
        /// Runs outside the semaphore. Accounts are read before the cache is cleared, so
        /// WithAccount pre-fills the old first account while SelectAccount still shows the picker;
        /// the new token reaches msalData and the broker through the after-access hook.
        /// </summary>
        public async Task<AuthenticationResult> AuthenticateInteractiveAsync(CancellationToken cancellationToken)
        {
            var accounts = await application.GetAccountsAsync();
            var firstAccount = accounts.FirstOrDefault();
            MsalString = string.Empty;
            try
            {
                return await application
                        .AcquireTokenInteractive(scopes)
                        .WithAccount(firstAccount)
                        .WithPrompt(Prompt.SelectAccount)
                        .ExecuteAsync(cancellationToken);
            }
            catch (MsalException errorEx) 
            {
                // Both cancellation codes become OperationCanceledException; any other MSAL error
                // is rethrown as a plain Exception carrying the code and message.
                if (errorEx.ErrorCode == "authentication_canceled" || errorEx.ErrorCode == "User_Canceled") //Canceled in popup or local
                {
                    throw new OperationCanceledException();
                }
                throw new Exception($"Authentication failed with error code {errorEx.ErrorCode}:{Environment.NewLine}{errorEx.Message}");
            }
        }

        /// <summary>
        /// Uses the first cached account; with none, MSAL throws MsalUiRequiredException, which
        /// GetAccessTokenAsync handles on its first attempt.
        /// </summary>
        private async Task<string> AcquireTokenSilentAsync(IPublicClientApplication application, CancellationToken cancellationToken)
        {
            var accounts = await application.GetAccountsAsync().ConfigureAwait(false);
            var firstAccount = accounts.FirstOrDefault();
            var authResult = await application
                .AcquireTokenSilent(scopes, firstAccount)
                .ExecuteAsync(cancellationToken).ConfigureAwait(false);
            return authResult.AccessToken;
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated calls do nothing.
            if (!disposed)
            {
                if (disposing)
                {
                    semaphore.Dispose();
                }
                disposed = true;
            }
        }

        public async Task RevokeTokenAsync()
        {
            // Waits without a cancellation token. Removing the account changes the cache, so the
            // after-access hook saves the smaller blob.
            await semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var accounts = await application.GetAccountsAsync();
                var firstAccount = accounts.FirstOrDefault();
                await application.RemoveAsync(firstAccount);
            }
            catch (MsalException ex)
            {
                throw new Exception($"Failed to logout.{Environment.NewLine}{ex}");
            }
            finally
            {
                semaphore.Release();
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
        }
        #endregion
    }
}
