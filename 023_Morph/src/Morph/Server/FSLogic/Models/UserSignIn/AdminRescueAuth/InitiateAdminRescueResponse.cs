using System;


namespace Morph.Server.FSLogic.Models.UserSignIn.AdminRescueAuth
{
    /// <summary>
    /// Represents issued admin rescue sign-in ticket and special identifier users can share
    /// when sending the encrypted request.
    /// </summary>
    [Serializable]
    public sealed class InitiateAdminRescueResponse
    {
        /// <summary>
        /// This is the only thing returned to the caller, and it is then used to make the encrypted
        /// request.
        /// </summary>
        internal string ResponseToken;

        public InitiateAdminRescueResponse(string responseToken)
        {
            this.ResponseToken = responseToken;
        }

        /// <summary>The session registration token the caller gets back (the response token).</summary>
        public string Sr => this.ResponseToken;
    }
}
