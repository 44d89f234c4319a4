/*
 * Builds the run-as accounts dashboard: each account is paired with the agent its migration state
 * points to, if the orchestrator still has that agent, and with the spaces whose security refers
 * to the account. Agents linked this way are collected, and every other agent that has ever
 * started is listed as detached. Accounts come out sorted by visible name, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model.Dashboards.Workers;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.BusinessLogic.Services
{
    public class RunAsAccountsDashboardService: IRunAsAccountsDashboardService
    {
        private readonly IAgentsOrchestrator _agentsOrchestrator;

        private readonly IRunAsAccountsManager _runAsAccountsManager;

        private readonly ISpacesManager _spacesManager;

        public RunAsAccountsDashboardService(IAgentsOrchestrator agentsOrchestrator, 
            IRunAsAccountsManager runAsAccountsManager, ISpacesManager spacesManager)
        {
            _agentsOrchestrator = agentsOrchestrator ?? throw new ArgumentNullException(nameof(agentsOrchestrator));
            _runAsAccountsManager = runAsAccountsManager ?? throw new ArgumentNullException(nameof(runAsAccountsManager));
            _spacesManager = spacesManager;
        }

        public RunAsAccountsDashboard GetDashboard()
        {
            // Spaces are grouped once by RunAsAccountRef so that each account's lookup below is a
            // keyed fetch rather than a scan.
            var spaceByRunAsAccount = _spacesManager.Spaces.ToLookup(x => x.SpaceSecurity.RunAsAccountRef);
            
            var dashboardItems = new List<RunAsAccountDashboardItem>();
            var agentGuids = new HashSet<Guid>();
            foreach (RunAsAccount runAsAccount in _runAsAccountsManager.GetAll())
            {
                // Each supported migration state names the agent to show; any other state throws,
                // which fails the whole dashboard.
                var agentIdFromState = runAsAccount.MigrationState switch
                {
                    RunAsAccountState.LinkedToAgent s => s.AgentInstanceId,
                    RunAsAccountState.MigratingAgent s => s.MigratingAgentInstanceId,
                    RunAsAccountState.PreparingToChangeAgent s => s.AgentInstanceId,
                    _ => throw new NotSupportedException("RunAsAccountState has not supported state by dashboard")
                };

                List<IServerSpace> spaces = spaceByRunAsAccount.Contains(runAsAccount.RunAsAccountRef)
                    ? spaceByRunAsAccount[runAsAccount.RunAsAccountRef].ToList()
                    : new List<IServerSpace>();

                // A found agent is recorded in agentGuids so that it is not listed as detached; a
                // missing agent yields an item with None.
                if (_agentsOrchestrator.TryFindAgent(agentIdFromState, out var agent ))
                {
                    dashboardItems.Add(new RunAsAccountDashboardItem(runAsAccount, agent.SomeIfNotNull(), spaces));
                    agentGuids.Add(agent.AgentInstanceId);
                }
                else
                {
                    dashboardItems.Add(new RunAsAccountDashboardItem(runAsAccount, FSharpOption<IComputingAgent>.None, spaces));
                }
            }
            List<IComputingAgent> detachedAgents = new List<IComputingAgent>();
            // Agent ids are deduplicated and those linked to an account are removed; each
            // remaining agent is looked up again and skipped if it has never started.
            foreach (var agentId in new HashSet<Guid>(_agentsOrchestrator.GetAll().Select(x => x.AgentInstanceId)).Except(agentGuids))
            {
                if (_agentsOrchestrator.TryFindAgent(agentId, out var agent) && agent.Status is not AgentStatus.NeverStarted)
                {
                    detachedAgents.Add(agent);
                }
            }
            // Accounts are sorted by name ignoring case; detached agents keep the orchestrator's
            // order.
            return new RunAsAccountsDashboard
            {
                RunAsAccounts = dashboardItems.OrderBy(x => x.RunAsAccount.FullVisibleName, StringComparer.OrdinalIgnoreCase).ToList(),
                DetachedAgents = detachedAgents
            };
        }
    }
}
