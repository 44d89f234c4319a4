/*
 * Gets a web space link for a named space by handing the request to a Ply workflow that runs as a
 * Task; the result holds either the link or an Exception.
 */
namespace Morph.Server.FSLogic.WebHooks
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using App.Connectors;
    using Microsoft.FSharp.Core;
    using Morph.Server.FSLogic.Interfaces;
    using Morph.Server.FSLogic.Models.WebHookGateway;
    using Morph.Server.FSLogic.WebHooks.Interfaces;

    public partial class WebAutomationConfigurationRetriever : IWebAutomationConfigurationRetriever
    {
        /// <summary>
        /// Neither the fields nor a constructor set these here; they must be assigned before the
        /// workflow reads them through this instance.
        /// </summary>
        internal IWebHookGatewaySettingResolver webHookGatewaySettingResolver;
        internal ISpacesService spacesService;
        internal IConfigurationsDbContext configurationsDbContext;

        public Task<FSharpResult<WebSpaceLink, Exception>> RetrieveWebSpaceLinkAsync(string spaceName, CancellationToken cancellationToken)
        {
            return Ply.TplPrimitives.runAsTask<FSharpResult<WebSpaceLink, Exception>>(new RetrieveWebSpaceLinkWorkflow(this, spaceName, cancellationToken));
        }
    }
}
