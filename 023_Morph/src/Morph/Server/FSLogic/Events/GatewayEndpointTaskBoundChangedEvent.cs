/*
 * Sealed gateway endpoint event that names a tenant and an endpoint and exposes both ids through
 * read-only properties.
 */
using Microsoft.FSharp.Core;
using System;

namespace Morph.Server.FSLogic.Events
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.Sealed]
    public sealed class GatewayEndpointTaskBoundChangedEvent : GatewayEndpointEventBase
    {
        internal string tenantId;
        internal string endpointId;

        public GatewayEndpointTaskBoundChangedEvent(Morph.Server.FSLogic.Models.InitiatorContext initiatorContext, string tenantId, string endpointId)
            : base(initiatorContext, endpointId)
        {
            this.tenantId = tenantId;
            // The endpoint id also goes to the base constructor; EndpointId returns this copy, not
            // whatever the base keeps.
            this.endpointId = endpointId;
        }

        public string TenantId => this.tenantId;

        public string EndpointId => this.endpointId;
    }
}
