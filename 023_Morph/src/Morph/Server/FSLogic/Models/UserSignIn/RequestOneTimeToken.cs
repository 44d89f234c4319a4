using System;
using Microsoft.FSharp.Core;


namespace Morph.Server.FSLogic.Models.UserSignIn
{
    /// <summary>
    /// Represents a one-time ticket that allows anonymous user to act on behalf of given user.
    /// </summary>
    [Serializable]
    public sealed class RequestOneTimeToken
    {
        #pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

        /// <summary>
        /// The token holder acts as the issuing user, so this value must not be logged or shown.
        /// </summary>
        internal string value;
        /// <summary>
        /// This is None when the token is not tied to a ticket.
        /// </summary>
        internal FSharpOption<string> ticketId;

        /// <summary>
        /// This is UTC, so compare it with UTC time only.
        /// </summary>
        internal DateTime expiresOnUtc;
        #pragma warning restore CS1591 // Missing XML comment for publicly visible type or member

        public RequestOneTimeToken(string value, FSharpOption<string> ticketId, DateTime expiresOnUtc)
        {
            this.value = value;
            this.ticketId = ticketId;
            this.expiresOnUtc = expiresOnUtc;
        }

        public string Value => this.value;

        public FSharpOption<string> TickedId => this.ticketId;

        public DateTime ExpiresOnUtc => this.expiresOnUtc;

        /// <summary>A token is valid until it expires.</summary>
        public bool IsValid() => DateTime.UtcNow <= this.expiresOnUtc;
    }
}
