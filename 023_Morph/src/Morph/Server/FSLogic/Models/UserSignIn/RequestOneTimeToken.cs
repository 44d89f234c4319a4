using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Exceptions;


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
    }
}
