/*
 * Holds the web automation settings in internal fields and exposes them through read-only public
 * properties. The optional values are FSharpOption fields, and an unassigned one is null, which F#
 * reads as None.
 */
namespace Morph.Server.FSLogic.WebHooks
{
    using System.Diagnostics;
    using Microsoft.FSharp.Core;
    using Morph.Server.FSLogic.Models.WebHookGateway;
    using Morph.Server.FSLogic.Models.WebTasks;
    // ReSharper disable InconsistentNaming
    // ReSharper disable NotAccessedField.Local

    // ReSharper disable once ClassNeverInstantiated.Global
    public class WebAutomationEnvironment
    {
        internal FSharpOption<WebSpaceEntity> webSpaceEntity;

        internal FSharpOption<string> tenantId;

        // ReSharper disable once NotAccessedField.Local
        internal string spaceName;

        internal FSharpOption<string> publicUrl;

        internal FSharpOption<GatewayWebSpaceFqn> gatewayWebSpaceFqn;

        /// <summary>
        /// These flags are separate from the option fields, and nothing in this class keeps
        /// IsGatewayConfigured in step with gatewayWebSpaceFqn or IsWebSpaceConfigured in step with
        /// webSpaceEntity.
        /// </summary>
        internal bool GatewayConfiguredFlag;
        internal bool WebSpaceConfiguredFlag;
        [DebuggerNonUserCode]
        public bool IsGatewayConfigured => GatewayConfiguredFlag;
        [DebuggerNonUserCode]
        public bool IsWebSpaceConfigured => WebSpaceConfiguredFlag;
        public FSharpOption<WebSpaceEntity> WebSpaceEntity => webSpaceEntity;
        public FSharpOption<string> PublicUrl => publicUrl;
        public FSharpOption<string> TenantId => tenantId;
        public FSharpOption<GatewayWebSpaceFqn> GatewayWebSpaceFqn => gatewayWebSpaceFqn;
    }
}
