using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.UserPermissions;


namespace Morph.Server.FSLogic.Models.UserSignIn.SignInRequests
{
    /// <summary>
    /// Encapsulates information about the user's sign-in "context", visible in UI
    /// when user navigates through very different kinds of web-pages in morph application.
    /// </summary>
    [Serializable]
    public class SignInContext
    {
        #pragma warning disable 1591   // Disable warning on XML comments for public members.

        /// <summary>
        /// Gets the intended (and may not be the actual one) scope in which identity
        /// should be logged-in.
        /// </summary>
        internal SignInScopes signInScope;

        /// <summary>
        /// Gets the initiator type of the sign-in. Normally corresponds to the web-site the user sign-in initiated at,
        /// but might change in rare circumstances (like, the 'Refresh Session' is initiated by the task, while
        /// all tasks normally run on the WebAdmin scope, and web tasks always run on 'WebApp' initiator).
        /// </summary>
        internal InitiatorType initiatorType;

        /// <summary>
        /// Gets the details about client (device) used for sign-in.
        /// </summary>
        internal ClientDetails clientDetails;

        public SignInContext()
        {
        }

        public SignInContext(InitiatorType initiatorType, ClientDetails clientDetails, SignInScopes signInScope)
        {
            this.initiatorType = initiatorType;
            this.clientDetails = clientDetails;
            this.signInScope = signInScope;
        }

        public SignInScopes SignInScope => signInScope;

        public InitiatorType InitiatorType => initiatorType;

        public ClientDetails ClientDetails => clientDetails;

        #pragma warning restore 1591   // Disable warning on XML comments for public members.
    }
}
