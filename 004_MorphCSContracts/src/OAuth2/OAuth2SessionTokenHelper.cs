/*
 * Stores and reads OAuth2 session tokens through a data connector's mutable state. Saving writes
 * the token with an only-if-newer strategy. When mutable state is both available and in use, it
 * then checks that the state returned holds the same access and refresh tokens. Reading picks
 * between the token embedded in the connector and the one in mutable state, and prefers the
 * embedded one only when its authorization time, compared in UTC at whole-second precision, is
 * strictly later.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.MutableStates;

namespace Morph.CSContracts.OAuth2
{
    public static class OAuth2SessionTokenHelper
    {
        public static async Task SaveOAuth2SessionStateAsync(this DataConnectorBase dataConnector, OAuth2SessionToken sessionToken, CancellationToken token)
        {
            // The state returned here is what the check below compares against, so a returned
            // state holding other tokens than those passed in makes the save throw.
            var savedState = await dataConnector.SetMutableStateAsync(OAuth2SessionState.FromToken(sessionToken), token, MutableStateProvider.UpdateStrategy.OnlyIfNewer) as OAuth2SessionState;

            if (dataConnector.IsMutableStateAvailable && dataConnector.UseMutableState)
            {
                // Null and empty tokens count as equal, because both become an empty string before
                // comparing.
                if (savedState?.SessionToken == null
                    || (savedState.SessionToken.AccessToken ?? string.Empty) != (sessionToken.AccessToken ?? string.Empty)
                    || (savedState.SessionToken.RefreshToken ?? string.Empty) != (sessionToken.RefreshToken ?? string.Empty))
                {
                    throw new InvalidOperationException("Failed to read session token from mutable state.");
                }
            }
        }

        public static async Task<OAuth2SessionToken> GetMostRecentSessionToken(this DataConnectorBase dataConnector, bool isMutableStateAvailable, bool useMutableState, bool allowCache, OAuth2SessionToken embeddedSessionToken, CancellationToken token)
        {
            // With mutable state off, no state is read and the embedded token is returned as is,
            // even when it is null.
            if (!isMutableStateAvailable || !useMutableState)
            {
                return embeddedSessionToken;
            }

            var mutableState = await dataConnector.GetMutableStateAsync<OAuth2SessionState>(allowCache, token);

            // Read gives AuthorizedOn as a local time and a new authorization as UTC: both are compared in UTC.
            if (embeddedSessionToken != null &&
                mutableState != null &&
                Truncate(embeddedSessionToken.AuthorizedOn.ToUniversalTime()) > Truncate(mutableState.SessionToken.AuthorizedOn.ToUniversalTime()))
            {
                return embeddedSessionToken;
            }

            // A tie goes to mutable state: embedded 10:00:00.900 and stored 10:00:00.100 both
            // truncate to 10:00:00, so the stored token is returned.
            return mutableState == null ? embeddedSessionToken : mutableState.SessionToken;
        }

        private static DateTime Truncate(DateTime value)
        {
            // Drops sub-second ticks and keeps Kind, so 12:30:45.678 becomes 12:30:45.
            return new DateTime(value.Ticks - (value.Ticks % TimeSpan.TicksPerSecond), value.Kind);
        }
    }
}
