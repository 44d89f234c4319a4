using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.MutableStates;

namespace Morph.DataDrivers.Common.Azure
{
    /// <summary>
    /// Abstract azure mutable state broker.
    /// </summary>
    public abstract class AzureMutableStateBrokerBase
    {
        /// <summary>
        /// Gets recent MSAL, async.
        /// </summary>
        /// <param name="existingMsal">The existing MSAL.</param>
        /// <param name="allowCache">Indicator, whether cache use should be preferred.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public abstract Task<byte[]> GetRecentMsal(byte[] existingMsal, bool allowCache,
            CancellationToken cancellationToken);

        /// <summary>
        /// Sets MSAL, async.
        /// </summary>
        /// <param name="msal">The MSAL.</param>
        /// <param name="token">The cancellation token.</param>
        public abstract Task SetRecentMsalAsync(byte[] msal, CancellationToken token);

        /// <summary>
        /// Gets access token, async.
        /// </summary>
        /// <param name="forceTransient">Forces transient connector state, not serialized and kept on server side.</param>
        /// <param name="notBefore">The notBefore.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public abstract Task<string> GetAccessTokenAsync(
            bool forceTransient,
            DateTime? notBefore,
            CancellationToken cancellationToken);

        /// <summary>
        /// Sets access token, async.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="forceTransient">Forces transient connector state, not serialized and kept on server side.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        public abstract Task SetAccessTokenAsync(string token, bool forceTransient, CancellationToken cancellationToken);


        /// <summary>
        /// Removes access token, async.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        public abstract Task RemoveAccessTokenAsync(CancellationToken cancellationToken);
    }

    /// <summary>
    /// A mutable state wrapper for token and his msal.
    /// </summary>
    public class MsalMutableStateBroker : AzureMutableStateBrokerBase
    {
        /// <summary>
        /// All reads and writes go through the connector, so its UseMutableState and
        /// IsMutableStateAvailable flags decide whether anything is stored.
        /// </summary>
        public MsalMutableStateBroker(DataConnectorBase connector)
        {
            this.connector = connector;
        }

        readonly DataConnectorBase connector;

        public override async Task<byte[]> GetRecentMsal(byte[] existingMsal, bool allowCache, CancellationToken cancellationToken)
        {
            // When mutable state cannot be used, the caller's own cache is handed back unchanged,
            // so the caller always gets a usable value.
            if (!connector.UseMutableState || !connector.IsMutableStateAvailable)
            {
                Loggers.MutableState.Verbose(@"Mutable state not available to read from. Sending directly.", 
                    connector.IsMutableStateAvailable, connector.UseMutableState);
                return existingMsal;
            }

            var msalState = await connector.GetMutableStateAsync<MsalMutableState>(allowCache, cancellationToken);
            if (msalState == null)
            {
                Loggers.MutableState.Verbose("There is no existing mutable MSAL state, falling back.");
                return existingMsal;
            }

            // An empty stored string means nothing was ever saved, so it falls back to the
            // caller's cache instead of decoding nothing.
            if (string.IsNullOrEmpty(msalState.MsalString))
            {
                Loggers.MutableState.Verbose("Retrieved mutable state doesn't have existing access token");
                return existingMsal;
            }

            Loggers.MutableState.Verbose("Retriving mutable state successful. MSAL was issued on {issued} and updated on {updated}",
               msalState.IssueDate, 
               msalState.LastUpdated);

            // The cache is stored as Base64 text, which SetRecentMsalAsync produces, so the two
            // must use the same encoding.
            return Convert.FromBase64String(msalState.MsalString);
        }


        public override async Task SetRecentMsalAsync(byte[] msal, CancellationToken token)
        {
            // A null cache is never written, so it cannot wipe out a cache stored earlier.
            if (!connector.UseMutableState || !connector.IsMutableStateAvailable || msal == null)
            {
                Loggers.MutableState.Verbose(@"Mutable state not available to write to. Returning.", 
                    connector.IsMutableStateAvailable,
                    connector.UseMutableState,
                    msal == null);
                return;
            }

            Loggers.MutableState.Verbose(@"Updating mutable state with connector {connectorId}", connector?.Id.ObfuscateIfVerbose());
            // IssueDate records the write time in UTC; LastUpdated is not set here.
            await connector.SetMutableStateAsync(new MsalMutableState
            {
                IssueDate = DateTime.UtcNow,
                MsalString = Convert.ToBase64String(msal),
            }, token);
        }

        /// <summary>
        /// Gets access token from whichever source necessary, calling MSAL.
        /// </summary>
        public override Task<string> GetAccessTokenAsync(
            bool forceTransient,
            DateTime? notBefore,
            CancellationToken cancellationToken)
        {
            // The persistent and transient stores are separate, so a token saved with one flag
            // value cannot be read back with the other.
            if (!forceTransient)
            {
                return GetPersistentAccessTokenAsync(cancellationToken, notBefore);
            }

            return GetTransientAccessTokenAsync(cancellationToken);
        }

        /// <summary>
        /// Persists access token to whichever destination is needed.
        /// </summary>
        public override Task SetAccessTokenAsync(
            string token, bool forceTransient, CancellationToken cancellationToken)
        {
            if (!forceTransient)
            {
                return SetPersistentAccessTokenAsync(token, cancellationToken);
            }

            return SetTransientAccessTokenAsync(token, cancellationToken);
        }

        public override async Task RemoveAccessTokenAsync(CancellationToken cancellationToken)
        {
            // The transient copy is removed whatever the mutable state flags, and the persistent one
            // is overwritten with a null token, so neither store returns the old token.
            connector.RemoveTransientState(MutableStateHolderKeys.AzureAccessTokenVolatileState);
            if (connector.UseMutableState && connector.IsMutableStateAvailable)
            {
                await connector.SetMutableStateAsync(new AzureAccessTokenMutableState
                {
                    AccessToken = null,
                    Issued = DateTime.UtcNow
                }, cancellationToken);
            }
        }

        /// <summary>
        /// Retrieves token from mutable state, but only if it mets the condition.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="notBefore">The notBefore.</param>
        /// <returns></returns>
        protected async Task<string> GetPersistentAccessTokenAsync(
            CancellationToken cancellationToken,
            DateTime? notBefore)
        {
            // Obtain the mutable state
            var tokenState = connector.UseMutableState && connector.IsMutableStateAvailable
                ? await connector.GetMutableStateAsync<AzureAccessTokenMutableState>(true, cancellationToken)
                : null;

            // A token issued before notBefore counts as missing. If the issue date or the state is
            // missing, the comparison is false and the stored token (or null) is returned.
            if (notBefore.HasValue && tokenState?.Issued < notBefore.Value)
                return null;

            // Return access token obtained from mutable state
            return tokenState?.AccessToken;
        }

        /// <summary>
        /// With mutable state unavailable the token is dropped without notice, and later persistent
        /// reads return null.
        /// </summary>
        protected async Task SetPersistentAccessTokenAsync(string token, CancellationToken cancellationToken)
        {
            if (connector.UseMutableState && connector.IsMutableStateAvailable)
            {
                await connector.SetMutableStateAsync(new AzureAccessTokenMutableState
                {
                    AccessToken = token,
                    Issued = DateTime.UtcNow
                }, cancellationToken);
            }
        }

        protected Task<string> GetTransientAccessTokenAsync(CancellationToken cancellationToken)
        {
            // This never reads mutable state, so it only returns tokens that
            // SetTransientAccessTokenAsync stored within the transient lifetime.
            if (!connector.TryGetTransientState(
                    MutableStateHolderKeys.AzureAccessTokenVolatileState,
                    out var value))
                return Task.FromResult<string>(null);

            // A stored value that is not a string comes back as null.
            return Task.FromResult(value as string);
        }

        protected Task SetTransientAccessTokenAsync(string token, CancellationToken cancellationToken)
        {
            connector.SetTransientState(
                MutableStateHolderKeys.AzureAccessTokenVolatileState,
                token,
                TransientTokenLifetime);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Transient tokens expire after one minute, so a caller that reads later must get a new
        /// token.
        /// </summary>
        static readonly TimeSpan TransientTokenLifetime = TimeSpan.FromMinutes(1);
    }

    
}
