using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// One entry of a web space's access list as the gateway keeps it: its id there, the user, the
    /// user's role and state.
    /// </summary>
    [Serializable]
    public sealed class WebSpaceAclItem
    {
        public WebSpaceAclItem(string gatewayAclId, WebSpaceUserIdentity identity, WebSpaceAclRole role, WebSpaceUserState state)
        {
            GatewayAclId = gatewayAclId;
            Identity = identity;
            Role = role;
            State = state;
        }

        public string GatewayAclId { get; }

        public WebSpaceUserIdentity Identity { get; }

        public WebSpaceAclRole Role { get; }

        public WebSpaceUserState State { get; }
    }
}
