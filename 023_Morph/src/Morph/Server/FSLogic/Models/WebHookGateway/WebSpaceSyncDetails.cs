using System;
using Morph.Server.FSLogic.Exceptions;
using Morph.Server.FSLogic.Utils;
using Microsoft.FSharp.Core;


namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    /// <summary>
    /// Sync state of a web space on Webhook Gateway.
    /// </summary>
    [Serializable]
    public sealed class WebSpaceSyncDetails : SyncDetails
    {
        // ReSharper disable InconsistentNaming

        internal string gatewayWebSpaceId;
        // ReSharper restore InconsistentNaming

        public string GatewayWebSpaceId => this.gatewayWebSpaceId;
    }
}
