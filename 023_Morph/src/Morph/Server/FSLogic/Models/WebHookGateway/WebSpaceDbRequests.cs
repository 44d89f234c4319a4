using System;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    /// <summary>
    /// A web space to be stored for a server space (the columns of a webSpace row that the store does not
    /// make itself: the tenant and gateway web space, the space name, the settings and the last sync).
    /// </summary>
    [Serializable]
    public sealed class CreateWebSpaceDbRequest
    {
        public CreateWebSpaceDbRequest(string spaceName, GatewayWebSpaceFqn gatewayWebSpaceFqn, WebSpaceConfiguration webSpaceConfiguration,
            WebSpaceSyncDetails syncDetails)
        {
            this.SpaceName = spaceName;
            this.GatewayWebSpaceFqn = gatewayWebSpaceFqn;
            this.WebSpaceConfiguration = webSpaceConfiguration;
            this.SyncDetails = syncDetails;
        }

        public string SpaceName { get; }
        public GatewayWebSpaceFqn GatewayWebSpaceFqn { get; }
        public WebSpaceConfiguration WebSpaceConfiguration { get; }
        public WebSpaceSyncDetails SyncDetails { get; }
    }

    /// <summary>New settings and last sync of a stored web space of a tenant.</summary>
    [Serializable]
    public sealed class UpdateWebSpaceDbRequest
    {
        public UpdateWebSpaceDbRequest(string tenantId, WebSpaceId webSpaceId, WebSpaceConfiguration webSpaceConfiguration, WebSpaceSyncDetails syncDetails)
        {
            this.TenantId = tenantId;
            this.WebSpaceId = webSpaceId;
            this.WebSpaceConfiguration = webSpaceConfiguration;
            this.SyncDetails = syncDetails;
        }

        public string TenantId { get; }
        public WebSpaceId WebSpaceId { get; }
        public WebSpaceConfiguration WebSpaceConfiguration { get; }
        public WebSpaceSyncDetails SyncDetails { get; }
    }

    /// <summary>A stored web space of a tenant to be deleted.</summary>
    [Serializable]
    public sealed class DeleteWebSpaceDbRequest
    {
        public DeleteWebSpaceDbRequest(string tenantId, WebSpaceId webSpaceId)
        {
            this.TenantId = tenantId;
            this.WebSpaceId = webSpaceId;
        }

        public string TenantId { get; }
        public WebSpaceId WebSpaceId { get; }
    }
}
