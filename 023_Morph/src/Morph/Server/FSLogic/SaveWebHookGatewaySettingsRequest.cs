using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic
{
    /// <summary>
    /// A change of the webhook gateway connection; it replaces the stored one whole.
    /// </summary>
    [Serializable]
    public sealed class SaveWebHookGatewaySettingsRequest
    {
        public SaveWebHookGatewaySettingsRequest(FSharpOption<Uri> gatewayUri, FSharpOption<string> tenantId, FSharpOption<string> publicKeyHash)
        {
            GatewayUri = gatewayUri;
            TenantId = tenantId;
            PublicKeyHash = publicKeyHash;
        }

        public FSharpOption<Uri> GatewayUri { get; }

        public FSharpOption<string> TenantId { get; }

        public FSharpOption<string> PublicKeyHash { get; }
    }
}
