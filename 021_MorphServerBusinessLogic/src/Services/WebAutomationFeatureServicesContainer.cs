using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// The web automation feature of a space once the orchestrator has brought it up: the space's link to its web
    /// space on the gateway and the web tasks and web task executions services over that link.
    /// </summary>
    public sealed class WebAutomationFeatureServicesContainer : IWebAutomationFeature
    {
        private readonly ISpacesService _spacesService;

        public WebAutomationFeatureServicesContainer(string spaceName, WebSpaceActiveLink webSpaceActiveLink,
            IWebTasksService webTasks, IWebTaskExecutionsService webTaskExecutions, ISpacesService spacesService)
        {
            SpaceName = spaceName;
            WebSpaceActiveLink = webSpaceActiveLink;
            WebTasks = webTasks;
            WebTaskExecutions = webTaskExecutions;
            _spacesService = spacesService;
        }

        /// <summary>The tenant of the gateway web space the space is linked to.</summary>
        public string TenantId => WebSpaceActiveLink.tenantId;

        public string SpaceName { get; }

        public IWebTasksService WebTasks { get; }

        public IWebTaskExecutionsService WebTaskExecutions { get; }

        public WebSpaceActiveLink WebSpaceActiveLink { get; }

        /// <summary>The space as the spaces service holds it now; None once it is gone.</summary>
        public FSharpOption<IServerSpace> Space => _spacesService.TryGetSpace(SpaceName);
    }
}
