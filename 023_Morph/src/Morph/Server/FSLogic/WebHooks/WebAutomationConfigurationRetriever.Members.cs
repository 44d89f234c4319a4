using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Ply;

namespace Morph.Server.FSLogic.WebHooks
{
    /// <summary>
    /// The web automation environment of a space: the gateway settings of the server (a gateway counts as configured
    /// with its tenant and address), and the web space stored for the space under that tenant in the configurations store.
    /// </summary>
    public partial class WebAutomationConfigurationRetriever
    {
        public WebAutomationConfigurationRetriever(IWebHookGatewaySettingResolver webHookGatewaySettingResolver, ISpacesService spacesService,
            IConfigurationsDbContext configurationsDbContext)
        {
            this.webHookGatewaySettingResolver = webHookGatewaySettingResolver;
            this.spacesService = spacesService;
            this.configurationsDbContext = configurationsDbContext;
        }

        public WebAutomationEnvironment RetrieveEnvironment(IServerSpace space, CancellationToken cancellationToken)
        {
            var gateway = this.webHookGatewaySettingResolver.WebHookGatewaySettings;
            var tenantId = gateway.GetConfiguredTenantId();
            FSharpOption<WebSpaceEntity> webSpace = null;
            if (tenantId != null)
            {
                using var scope = this.configurationsDbContext.CreateScope();
                webSpace = scope.WebSpacesRepository.GetBySpaceName(tenantId.Value, space.Name);
            }

            return new WebAutomationEnvironment
            {
                spaceName = space.Name,
                tenantId = tenantId,
                webSpaceEntity = webSpace,
                gatewayWebSpaceFqn = webSpace == null ? null : FSharpOption<Models.WebTasks.GatewayWebSpaceFqn>.Some(webSpace.Value.GatewayWebSpaceFqn),
                publicUrl = null,
                GatewayConfiguredFlag = gateway.IsConfigured() && gateway.gatewayUri != null,
                WebSpaceConfiguredFlag = webSpace != null,
            };
        }

        /// <summary>The link of a space to its web space; a space that is missing or has none comes back as the Error case.</summary>
        internal sealed class RetrieveWebSpaceLinkWorkflow : FSharpFunc<Unit, Ply<FSharpResult<WebSpaceLink, Exception>>>
        {
            private readonly WebAutomationConfigurationRetriever retriever;
            private readonly string spaceName;
            private readonly CancellationToken cancellationToken;

            internal RetrieveWebSpaceLinkWorkflow(WebAutomationConfigurationRetriever retriever, string spaceName, CancellationToken cancellationToken)
            {
                this.retriever = retriever;
                this.spaceName = spaceName;
                this.cancellationToken = cancellationToken;
            }

            public override Ply<FSharpResult<WebSpaceLink, Exception>> Invoke(Unit unitVar)
            {
                try
                {
                    var space = this.retriever.spacesService.TryGetSpace(this.spaceName);
                    if (space == null)
                    {
                        return Result(new Exception($"Space '{this.spaceName}' not found"));
                    }

                    var environment = this.retriever.RetrieveEnvironment(space.Value, this.cancellationToken);
                    if (!environment.IsWebSpaceConfigured)
                    {
                        return Result(new Exception($"Space '{this.spaceName}' has no linked web space on the gateway"));
                    }

                    var webSpace = environment.WebSpaceEntity.Value;
                    return new Ply<FSharpResult<WebSpaceLink, Exception>>(FSharpResult<WebSpaceLink, Exception>.NewOk(new WebSpaceLink
                    {
                        webSpaceEntity = webSpace,
                        tenantId = environment.TenantId.Value,
                        spaceName = space.Value.Name,
                        space = space.Value,
                        GatewayWebSpaceReference = webSpace.GatewayWebSpaceFqn,
                    }));
                }
                catch (Exception ex)
                {
                    return Result(ex);
                }
            }

            private static Ply<FSharpResult<WebSpaceLink, Exception>> Result(Exception ex) =>
                new Ply<FSharpResult<WebSpaceLink, Exception>>(FSharpResult<WebSpaceLink, Exception>.NewError(ex));
        }
    }
}
