using System;

namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    /// <summary>The last sync of a web task with the gateway: its tag and date, and the gateway web task it is synced to.</summary>
    [Serializable]
    public sealed class WebTaskSyncDetails : SyncDetails
    {
        // ReSharper disable InconsistentNaming
        internal string gatewayWebTaskId;
        // ReSharper restore InconsistentNaming

        public string GatewayWebTaskId => this.gatewayWebTaskId;
    }
}
