using System.Threading;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Services.CustomApiServer;
using Morph.Server.BusinessLogic.Services.SftpServer;
using Morph.Server.BusinessLogic.Services.SpaceTasks;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.WebHooks.Interfaces;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Reads the state of each feature module the orchestrators keep for the space; a space for which an
    /// orchestrator keeps no module has that feature disabled. The web automation environment is the gateway
    /// configuration of the space as the configuration retriever reads it.
    /// </summary>
    public sealed class AggregatedSpaceFeatureStateService : IAggregatedSpaceFeatureStateService
    {
        private readonly IApiServerModulesOrchestrator _apiServerModulesOrchestrator;
        private readonly ISpaceCatalogServicesOrchestrator _catalogServicesOrchestrator;
        private readonly ISpaceTasksServicesOrchestrator _tasksServicesOrchestrator;
        private readonly ISpaceWebAutomationServicesOrchestrator _webAutomationServicesOrchestrator;
        private readonly IWebAutomationConfigurationRetriever _webAutomationConfigurationRetriever;
        private readonly ISftpServerServicesOrchestrator _sftpServerServicesOrchestrator;

        public AggregatedSpaceFeatureStateService(
            IApiServerModulesOrchestrator apiServerModulesOrchestrator,
            ISpaceCatalogServicesOrchestrator catalogServicesOrchestrator,
            ISpaceTasksServicesOrchestrator tasksServicesOrchestrator,
            ISpaceWebAutomationServicesOrchestrator webAutomationServicesOrchestrator,
            IWebAutomationConfigurationRetriever webAutomationConfigurationRetriever,
            ISftpServerServicesOrchestrator sftpServerServicesOrchestrator)
        {
            _apiServerModulesOrchestrator = apiServerModulesOrchestrator;
            _catalogServicesOrchestrator = catalogServicesOrchestrator;
            _tasksServicesOrchestrator = tasksServicesOrchestrator;
            _webAutomationServicesOrchestrator = webAutomationServicesOrchestrator;
            _webAutomationConfigurationRetriever = webAutomationConfigurationRetriever;
            _sftpServerServicesOrchestrator = sftpServerServicesOrchestrator;
        }

        public AggregatedSpaceFeaturesState GetForSpace(IServerSpace space)
        {
            return new AggregatedSpaceFeaturesState(
                StateOf(_apiServerModulesOrchestrator.GetFor(space), m => m.State),
                StateOf(_catalogServicesOrchestrator.GetForSpace(space), m => m.FeatureState),
                StateOf(_tasksServicesOrchestrator.GetForSpace(space), m => m.FeatureState),
                StateOf(_webAutomationServicesOrchestrator.GetForSpace(space), m => m.FeatureState),
                _webAutomationConfigurationRetriever.RetrieveEnvironment(space, CancellationToken.None),
                StateOf(_sftpServerServicesOrchestrator.GetForSpace(space), m => m.FeatureState));
        }

        private static SpaceFeatureState<TModel> StateOf<TModule, TModel>(FSharpOption<TModule> module, System.Func<TModule, SpaceFeatureState<TModel>> state) =>
            module == null ? SpaceFeatureState<TModel>.Disabled : state(module.Value);
    }
}
