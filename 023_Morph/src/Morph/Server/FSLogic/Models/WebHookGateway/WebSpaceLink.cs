using System;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    /// <summary>
    /// Container for <see cref="WebSpaceEntity"/> and link with the actual space.
    /// </summary>
    [Serializable]
    public class WebSpaceLink
    {
        // ReSharper disable InconsistentNaming
        internal WebSpaceEntity webSpaceEntity;
        
        internal string tenantId;

        internal string spaceName;

        /// <summary>
        /// This holds the resolved space, along with its tenant and name.
        /// </summary>
        internal IServerSpaceLight space;

        /// <summary>
        /// This only references the gateway web space; it does not carry its state.
        /// </summary>
        internal GatewayWebSpaceFqn GatewayWebSpaceReference;

        /// <summary>The gateway web space the link names, under the name the web space controller reads.</summary>
        internal GatewayWebSpaceFqn gatewayWebSpaceFqn => GatewayWebSpaceReference;
        // ReSharper restore InconsistentNaming
    }
}
