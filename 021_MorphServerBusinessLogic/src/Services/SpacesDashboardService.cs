/*
 * Builds the spaces dashboard. Each space, taken in name order, gets one item holding its task
 * count, its aggregated feature state, and the run-as account and computing agent when they can be
 * found. The account comes from the space's security reference. The agent is then found through
 * the account's agent instance id. A space without a resolvable account always gets None for both
 * the account and the agent.
 */
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Model.Dashboards.Spaces;
using Morph.Server.FSLogic.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.BusinessLogic.Services
{
    public class SpacesDashboardService : ISpacesDashboardService
    {
        private readonly IAgentsOrchestrator _agentsOrchestrator;
        private readonly IRunAsAccountsManager _runAsAccountsManager;
        private readonly ISpacesManager _spacesManager;
        private readonly ISpaceTasksService _spaceTasksService;
        private readonly IAggregatedSpaceFeatureStateService _aggregatedSpaceFeatureStateService;

        public SpacesDashboardService(IAgentsOrchestrator agentsOrchestrator, IRunAsAccountsManager runAsAccountsManager, ISpacesManager spacesManager, 
            ISpaceTasksService spaceTasksService, IAggregatedSpaceFeatureStateService aggregatedSpaceFeatureStateService)
        {
            _agentsOrchestrator = agentsOrchestrator;
            _runAsAccountsManager = runAsAccountsManager;
            _spacesManager = spacesManager;
            _spaceTasksService = spaceTasksService;
            _aggregatedSpaceFeatureStateService = aggregatedSpaceFeatureStateService;
        }
        public SpacesDashboard GetDashboard()
        {
            // OrderBy on strings uses the default comparer, which is culture-sensitive, so the
            // order of the items follows the current culture.
            var spaces = _spacesManager.Spaces.OrderBy(x => x.Name).ToArray();
            var spacesDashboardItems = new List<SpacesDashboardItem>();
            foreach (var space in spaces)
            {
                var tasksCount = _spaceTasksService.GetTasksCount(space);
                
                var aggregatedState =  _aggregatedSpaceFeatureStateService.GetForSpace(space);

                // The agent is looked up only when the run-as account was found, because its id
                // comes from that account.
                if (_runAsAccountsManager.TryGetById(space.SpaceSecurity.RunAsAccountRef, out var runAsAccount))
                {
                    // The bool result is ignored. SomeIfNotNull below turns a null agent into
                    // None, so a space whose agent cannot be found still gets an item.
                    _agentsOrchestrator.TryFindAgent(runAsAccount.AgentInstanceId, out var agent);
                    spacesDashboardItems.Add(new SpacesDashboardItem(space, FSContracts.OptionExt.SomeIfNotNull(runAsAccount), FSContracts.OptionExt.SomeIfNotNull(agent), aggregatedState, tasksCount));
                }else
                {
                    // With no matching run-as account, both the account and the agent are None,
                    // but the task count and aggregated state are still shown.
                    spacesDashboardItems.Add(new SpacesDashboardItem(space, Microsoft.FSharp.Core.FSharpOption<Morph.Server.FSLogic.Models.RunAsAccount>.None, Microsoft.FSharp.Core.FSharpOption<Morph.Server.BusinessLogic.Services.ComputingAgents.IComputingAgent>.None, aggregatedState, tasksCount));

                }
            }

            return new SpacesDashboard {Values = spacesDashboardItems };
        }
    }
}
