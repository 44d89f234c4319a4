using System;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    /// <summary>
    /// Extension of <see cref="WebSpaceLink"/> with not null WebSpaceEntity field that holds the associated WebSpace entity.
    /// <see cref="WebSpaceLink"/> 
    /// </summary>
    [Serializable]
    public class WebSpaceActiveLink
    {
        // ReSharper disable InconsistentNaming
        internal WebSpaceEntity webSpaceEntity;

        /// <summary>
        /// These name the space and tenant that the gateway web space is linked to.
        /// </summary>
        internal string tenantId;

        internal string spaceName;

        /// <summary>
        /// Unlike WebSpaceLink, this holds the gateway-side web space object itself.
        /// </summary>
        internal GatewayWebSpace gatewayWebSpace;
        // ReSharper restore InconsistentNaming

        public WebSpaceActiveLink(string spaceName, string tenantId, WebSpaceEntity webSpaceEntity, GatewayWebSpace gatewayWebSpace)
        {
            this.spaceName = spaceName;
            this.tenantId = tenantId;
            this.webSpaceEntity = webSpaceEntity;
            this.gatewayWebSpace = gatewayWebSpace;
        }

        public GatewayWebSpace GatewayWebSpace => gatewayWebSpace;
    }
}
