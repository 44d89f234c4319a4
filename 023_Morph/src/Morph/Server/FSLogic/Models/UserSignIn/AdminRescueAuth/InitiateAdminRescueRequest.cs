using System;

namespace Morph.Server.FSLogic.Models.UserSignIn.AdminRescueAuth
{
    /// <summary>
    /// Starts an emergency admin sign-in from the server machine itself, as the Windows rescue login sends it:
    /// the data pipe the local client proxy opened (its handle, as decimal text), the server side random string,
    /// the device token of the request, and the claims of the Windows user who asks.
    /// </summary>
    [Serializable]
    public sealed class InitiateAdminRescueRequest
    {
        public InitiateAdminRescueRequest(string pipeHandle, string rndM, string requestToken, ExtIdPClaimsData claims)
        {
            this.PipeHandle = pipeHandle;
            this.RndM = rndM;
            this.RequestToken = requestToken;
            this.Claims = claims;
        }

        public string PipeHandle { get; }

        public string RndM { get; }

        public string RequestToken { get; }

        public ExtIdPClaimsData Claims { get; }
    }
}
