using System;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    /// <summary>
    /// A web space as this server keeps it: its id, its settings, its link to the gateway web
    /// space and whether its stored signature is valid.
    /// </summary>
    [Serializable]
    public sealed class WebSpaceEntity
    {
        public WebSpaceEntity(WebSpaceId webSpaceId, WebSpaceConfiguration webSpaceConfiguration,
            WebSpaceSyncDetails syncDetails, GatewayWebSpaceFqn gatewayWebSpaceFqn, bool isSignatureValid)
        {
            this.WebSpaceId = webSpaceId;
            this.WebSpaceConfiguration = webSpaceConfiguration;
            this.SyncDetails = syncDetails;
            this.GatewayWebSpaceFqn = gatewayWebSpaceFqn;
            this.isSignatureValid = isSignatureValid;
        }

        public WebSpaceId WebSpaceId { get; }

        public WebSpaceConfiguration WebSpaceConfiguration { get; }

        public WebSpaceSyncDetails SyncDetails { get; }

        public GatewayWebSpaceFqn GatewayWebSpaceFqn { get; }

        /// <summary>The space the web space is linked to (its name as the store keeps it).</summary>
        public string SpaceId { get; init; }

        // ReSharper disable once InconsistentNaming
        public bool isSignatureValid { get; }
    }
}
