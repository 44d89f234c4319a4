/*
 * Issues random one-time tokens that expire after an hour, are stored by value, and may be bound
 * to an optional ticket id. Checking a token consumes it. A timer running every minute purges
 * tokens that were never checked.
 */
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.UserSignIn;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using static Morph.FSContracts.OptionExt;

namespace Morph.Server.BusinessLogic.Services
{
    public class RequestOneTimeTokenService : IDisposable, IRequestOneTimeTokenService, Interfaces.IRequestTokenService
    {
        private ConcurrentDictionary<string, RequestOneTimeToken> _requestTokens = new ConcurrentDictionary<string, RequestOneTimeToken>();
        private static TimeSpan TokenDuration = TimeSpan.FromHours(1);
        private Timer _collectorTimer;

        public RequestOneTimeTokenService()
        {
            _collectorTimer = new Timer(new TimerCallback(RemoveExpired), null, TimeSpan.FromSeconds(60), TimeSpan.FromSeconds(60));
        }

        public RequestOneTimeToken Generate(Microsoft.FSharp.Core.FSharpOption<string> ticketId)
        {
            // Expiry is fixed at creation, one hour after issue.
            var token = new RequestOneTimeToken(CryptoHelper.GenerateRandomHexString(16), ticketId, DateTime.UtcNow.Add(TokenDuration));
            // If the generated value is already present, TryAdd leaves the stored token in place,
            // yet the new one is still returned.
            _requestTokens.TryAdd(token.Value, token);
            return token;
        }

        public bool CheckAndRepay(string value, Microsoft.FSharp.Core.FSharpOption<string> ticketId)
        {
            // Removing before validating makes every check single-use: an expired or
            // ticket-mismatched token is consumed too.
            if (_requestTokens.TryRemove(value, out var token))
            {
                if (!token.IsValid())
                {
                    return false;
                }

                // The ticket only matters when both sides carry one: a token bound to "A" passes a
                // check with None, and fails only against a different ticket such as "B".
                if (ticketId.IsSome() && token.TickedId.IsSome() && ticketId.Value != token.TickedId.Value)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>The ticketless form: a token for no ticket.</summary>
        RequestOneTimeToken Interfaces.IRequestTokenService.Generate() => this.Generate(Microsoft.FSharp.Core.FSharpOption<string>.None);

        /// <summary>
        /// Passing None skips the ticket comparison, so any unexpired token is accepted.
        /// </summary>
        bool Interfaces.IRequestTokenService.CheckAndRepay(string value) => this.CheckAndRepay(value, Microsoft.FSharp.Core.FSharpOption<string>.None);

        private void RemoveExpired(object state)
        {
            try
            {
                var now = DateTime.UtcNow;
                // A ConcurrentDictionary can be enumerated while it is being modified, so removing
                // entries during this loop does not throw.
                foreach (var token in _requestTokens)
                {
                    if (now > token.Value.ExpiresOnUtc)
                    {
                        _requestTokens.TryRemove(token.Key, out var removed);
                    }
                }
            }
            catch (Exception)
            {
                // Errors are swallowed so that a failed sweep stays inside the timer callback; any
                // leftover tokens are purged on the next tick.
                return;
            }
        }

        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Stops the cleanup sweeps; tokens already issued stay checkable.
                    _collectorTimer.Dispose();
                }

                disposedValue = true;
            }
        }

        void IDisposable.Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
