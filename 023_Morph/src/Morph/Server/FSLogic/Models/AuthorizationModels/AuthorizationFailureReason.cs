/*
 * Holds one message explaining an authorization failure; the constructor stores it as given, with
 * no null check, and Message returns it unchanged.
 */
using System;

using Morph.Server.FSLogic;

namespace Morph.Server.FSLogic.Models.AuthorizationModels
{
    [Serializable]
    public class AuthorizationFailureReason
    {
        internal string message;

        public AuthorizationFailureReason(string message)
        {
            this.message = message;
        }

        public string Message => this.message;
    }
}
