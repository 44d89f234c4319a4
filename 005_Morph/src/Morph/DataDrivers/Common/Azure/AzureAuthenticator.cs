/*
 * Gets access tokens for a user account through an MSAL client application whose token cache lives
 * in memory as serialized bytes and is mirrored to a state broker. The client application is built
 * on first use, and its cache callbacks load those bytes before MSAL reads the cache and save them
 * back after any change. GetAccessTokenAsync first returns a token the broker already holds, and
 * otherwise loads cache bytes from the broker and acquires a token silently.
 * RefreshAccessTokenAsync does the same but forces MSAL to refresh. A semaphore serializes these
 * two methods and RevokeTokenAsync, so only one of them touches the shared cache bytes at a time.
 */
using Microsoft.Identity.Client;
using Morph.CSContracts.Logging;

namespace Morph.DataDrivers.Common.Azure;

/// <summary>
/// Generic JWT authenticator.
/// </summary>
public abstract class AzureAuthenticator<TClientApp> : IAzureAuthenticator, IDisposable where TClientApp : IClientApplicationBase
{
    /// <summary>
    /// Built lazily so that the abstract CreateClientApplication does not run from this
    /// constructor, before a subclass's own constructor has set its fields; ExecutionAndPublication
    /// lets only one thread build it.
    /// </summary>
    protected readonly Lazy<TClientApp> ClientApplication;
    protected string[] Scopes;
    protected AzureMutableStateBrokerBase MutableStateBroker;

    /// <summary>
    /// Allows one holder at a time; InvalidateCachedCredentialsAsync does not take it.
    /// </summary>
    private readonly SemaphoreSlim LockSemaphore = new(initialCount: 1, maxCount: 1);

    protected AzureAuthenticator(AzureMutableStateBrokerBase mutableStateBroker, string[] scopes)
    {
        Scopes = scopes ?? throw new ArgumentNullException(nameof(scopes));
        // A null broker is replaced rather than rejected, while null scopes throw.
        MutableStateBroker = mutableStateBroker ?? new VerboseStateBroker();
        ClientApplication = new Lazy<TClientApp>(SetupClientApplication, LazyThreadSafetyMode.ExecutionAndPublication);
    }

    private byte[]? msal;
    /// <summary>
    /// Serialized MSAL token cache.
    /// </summary>
    protected byte[]? Msal
    {
        get => msal;
        set => msal = value;
    }
    /// <summary>
    /// Same as <see cref="Msal"/>, but encodes and decodes a base64 string.
    /// </summary>
    public string MsalString
    {
        get
        {
            // A null cache gives an empty string, and bytes {1, 2, 3} give "AQID".
            return Msal == null ? string.Empty : Convert.ToBase64String(Msal);
        }
        set
        {
            // Empty or whitespace input clears the cache to null, so an empty string round-trips
            // through null back to an empty string.
            Msal = string.IsNullOrWhiteSpace(value) ? null : Convert.FromBase64String(value);
        }
    }

    protected abstract TClientApp CreateClientApplication();

    protected virtual TClientApp SetupClientApplication()
    {
        var app = CreateClientApplication();
        // Both callbacks are attached once, when the lazy value is first built, and read and write
        // the Msal property.
        app.UserTokenCache.SetBeforeAccess(BeforeAccessNotification);
        app.UserTokenCache.SetAfterAccess(AfterAccessNotification);
        return app;
    }

    protected virtual void BeforeAccessNotification(TokenCacheNotificationArgs args)
    {
        // The second argument clears MSAL's in-memory cache before loading, so the cache reflects
        // Msal exactly and nothing from an earlier load remains.
        args.TokenCache.DeserializeMsalV3(Msal, true);
    }

    protected virtual void AfterAccessNotification(TokenCacheNotificationArgs args)
    {
        if (!args.HasStateChanged) return;
        Loggers.MutableState.Verbose("Access token cache state has changed. Saving new access token.");
        Msal = args.TokenCache.SerializeMsalV3();
        // The save to the broker is not awaited, so this callback returns before the broker
        // finishes storing the bytes.
        _ = MutableStateBroker.SetRecentMsalAsync(Msal, CancellationToken.None);
    }

    /// <summary>
    /// Uses cached the refresh token, retrieved from <see cref="AzureMutableStateBrokerBase"/> to get <see cref="TClientApp"/> and <see cref="Msal"/>, storing both back using the broker after each operation.
    /// </summary>
    public virtual async Task<string> GetAccessTokenAsync(CancellationToken cancellationToken)
    {
        // The client application is built before the lock is taken, so a first call may build it
        // while another caller holds the semaphore.
        var clientApplication = ClientApplication.Value;
        string result;
        await LockSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // See if the saved token is still alive
            var token = await MutableStateBroker.GetAccessTokenAsync(true, null, cancellationToken: cancellationToken).ConfigureAwait(false);
            if (!string.IsNullOrEmpty(token))
            {
                Loggers.MutableState.Verbose("Testing cached access token.");
                return token;
            }
            try
            {
                // Msal must be assigned before the silent call, because MSAL's cache read runs
                // BeforeAccessNotification, which loads these bytes.
                Msal = await MutableStateBroker.GetRecentMsal(Msal, true, cancellationToken).ConfigureAwait(false);
                if (Msal == null)
                {
                    Loggers.MutableState.Verbose("MSAL not cached, or has been reset. Cannot get an access token silently.");
                    throw new Exception("No device code flow configured while authorization for silent access token acquisition is not found.");
                }
                // The fresh token is stored in the broker, so the next call returns it from the
                // broker's cache without reaching MSAL.
                result = await GetAccessTokenAsyncCore(clientApplication, cancellationToken).ConfigureAwait(false);
                await MutableStateBroker.SetAccessTokenAsync(result, true, cancellationToken: cancellationToken).ConfigureAwait(false);
                return result;
            }
            catch (MsalUiRequiredException)
            {
                Loggers.MutableState.Verbose("Silent acquisition is required, but MSAL cache is invalid. Deleting cache and attempting interactive login.");
                // The retry asks the broker with false instead of true. It is outside the inner
                // try, so any failure here reaches the caller, and a null result is not checked
                // again.
                Msal = await MutableStateBroker.GetRecentMsal(Msal, false, cancellationToken);
                result = await GetAccessTokenAsyncCore(clientApplication, cancellationToken);
                await MutableStateBroker.SetAccessTokenAsync(result, true, cancellationToken: cancellationToken);
                return result;
            }
        }
        finally
        {
            LockSemaphore.Release();
        }
    }

    /// <summary>
    /// Forces refresh of <see cref="AzureMutableStateBrokerBase.GetAccessTokenAsync"/>.
    /// </summary>
    public virtual async Task<string> RefreshAccessTokenAsync(CancellationToken cancellationToken)
    {
        var clientApplication = ClientApplication.Value;
        string result;
        await LockSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // The broker is always asked with false here, unlike the first attempt in
            // GetAccessTokenAsync.
            Msal = await MutableStateBroker.GetRecentMsal(Msal, false, cancellationToken).ConfigureAwait(false);
            if (Msal == null)
            {
                Loggers.MutableState.Verbose("MSAL not cached, or has been reset. Cannot get an access token silently.");
                throw new Exception("No device code flow configured while authorization for silent access token acquisition is not found.");
            }
            result = await AcquireTokenForceRefreshAsyncCore(clientApplication, cancellationToken).ConfigureAwait(false);
            await MutableStateBroker.SetAccessTokenAsync(result, true, cancellationToken: cancellationToken).ConfigureAwait(false);
            return result;
        }
        finally
        {
            LockSemaphore.Release();
        }
    }
    /// <summary>
    /// Uses cached the refresh token, to get <see cref="IClientApplicationBase"/> and <see cref="Msal"/>, storing both back on changes.
    /// </summary>
    protected virtual async Task<string> AcquireTokenForceRefreshAsyncCore(TClientApp app, CancellationToken cancellationToken)
    {
        // Only the first cached account is used; with no accounts the account passed on is null.
        var account = (await app.GetAccountsAsync().ConfigureAwait(false)).FirstOrDefault();
        // Forcing refresh makes MSAL skip a cached access token that is still valid and redeem the
        // refresh token instead.
        var accessToken = await app.AcquireTokenSilent(Scopes, account).WithForceRefresh(true).ExecuteAsync(cancellationToken).ConfigureAwait(false);
        Loggers.MutableState.Verbose("Access token will expire at {ExpiresOn}. ", accessToken?.ExpiresOn);
        // Returns null if MSAL gave no result.
        return accessToken?.AccessToken;
    }
    /// <summary>
    /// Uses cached the refresh token, to get <see cref="IClientApplicationBase"/> and <see cref="Msal"/>, storing both back on changes.
    /// </summary>
    protected virtual async Task<string> GetAccessTokenAsyncCore(TClientApp app, CancellationToken cancellationToken)
    {
        var account = (await app.GetAccountsAsync().ConfigureAwait(false)).FirstOrDefault();
        var accessToken = await app.AcquireTokenSilent(Scopes, account).ExecuteAsync(cancellationToken).ConfigureAwait(false);
        Loggers.MutableState.Verbose("Access token will expire at {ExpiresOn}. ", accessToken?.ExpiresOn);
        return accessToken?.AccessToken;
    }

    /// <summary>
    /// Removes the cached access token, so that the next call to <see cref="GetAccessTokenAsync"/> acquires a new one.
    /// </summary>
    public Task InvalidateCachedCredentialsAsync(CancellationToken cancellationToken)
    {
        // Clears only the broker's access token without the semaphore, leaving Msal untouched, so
        // the next GetAccessTokenAsync still reaches MSAL silently.
        return MutableStateBroker.RemoveAccessTokenAsync(cancellationToken);
    }

    /// <summary>
    /// Removes any accounts from MSAL's <see cref="IClientApplicationBase.UserTokenCache"/>.
    /// </summary>
    public async Task RevokeTokenAsync()
    {
        var app = ClientApplication.Value;
        // Waits without a cancellation token.
        await LockSemaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            var accounts = await app.GetAccountsAsync();
            var account = accounts.FirstOrDefault();
            // Removing the account raises an MSAL cache change, and AfterAccessNotification then
            // saves the updated cache through the broker. This call holds the semaphore throughout.
            await app.RemoveAsync(account);
            Loggers.MutableState.Verbose("Account sign out requested and processed.");
        }
        catch (MsalException ex)
        {
            // The MSAL exception's text is appended to the message, not attached as
            // InnerException.
            throw new Exception("Cannot sign out properly." + Environment.NewLine + ex);
        }
        finally
        {
            LockSemaphore.Release();
        }
    }

    /// <summary>
    /// Empty in the base class, so subclasses override it to release their own resources.
    /// </summary>
    protected virtual void Dispose(bool disposing) { }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
