/*
 * Builds a dashboard that lists each run-as account with the spaces that run under it and the
 * computing agent it is linked to. It also lists started agents that no account is linked to. The
 * constructor subscribes to events from the agents orchestrator, the run-as accounts manager and
 * the spaces manager. Most handlers rebuild the whole dashboard with GetDashboard and push it
 * through the notifications service. Agent status and job-count changes push only the affected
 * agent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Spaces;

namespace Morph.Server.BusinessLogic.Services
{
	/// <summary>
	/// One dashboard row: an account, its agent when the orchestrator found one (None otherwise),
	/// and the spaces whose security names this account.
	/// </summary>
	public class RunAsAccountDashboardItem
	{
		public RunAsAccount RunAsAccount
		{
			get;
		}

		public FSharpOption<IComputingAgent> ComputingAgent
		{
			get;
		}

		public List<IServerSpace> Spaces
		{
			get;
		} = new List<IServerSpace>();

		public RunAsAccountDashboardItem(RunAsAccount runAsAccount, FSharpOption<IComputingAgent> computingAgent, List<IServerSpace> spaces)
		{
			RunAsAccount = runAsAccount ?? throw new ArgumentNullException(nameof(runAsAccount));
			ComputingAgent = computingAgent;
			Spaces = spaces ?? throw new ArgumentNullException(nameof(spaces));
		}
	}

	public class RunAsAccountsDashboard
	{
		public List<RunAsAccountDashboardItem> RunAsAccounts
		{
			get;
			set;
		} = new List<RunAsAccountDashboardItem>();

		public List<IComputingAgent> DetachedAgents
		{
			get;
			set;
		} = new List<IComputingAgent>();
	}

	public class RunAsAccountsDashboadService : IRunAsAccountsDashboadService
	{
		private readonly IAgentsOrchestrator _agentsOrchestrator;
		private readonly IRunAsAccountsManager _runAsAccountsManager;
		private readonly ISpacesManager _spacesManager;
		private readonly INotificationsService _notificationsService;

		public RunAsAccountsDashboadService(IAgentsOrchestrator agentsOrchestrator, IRunAsAccountsManager runAsAccountsManager, ISpacesManager spacesManager, INotificationsService notificationsService)
		{
			_agentsOrchestrator = agentsOrchestrator ?? throw new ArgumentNullException(nameof(agentsOrchestrator));
			_runAsAccountsManager = runAsAccountsManager ?? throw new ArgumentNullException(nameof(runAsAccountsManager));
			_spacesManager = spacesManager;
			_notificationsService = notificationsService;

			_agentsOrchestrator.AgentStatusChanged += _agentsOrchestrator_AgentStatusChanged;
			_agentsOrchestrator.CollectionChanged += _agentsOrchestrator_CollectionChanged;
			_agentsOrchestrator.JobsCountChanged += _agentsOrchestrator_JobsCountChanged;
			_agentsOrchestrator.MetricsUpdated += _agentsOrchestrator_MetricsUpdated;

			_runAsAccountsManager.CollectionChanged += _runAsAccountsManager_CollectionChanged;

			spacesManager.OnSpaceUpdated += SpacesManager_OnSpaceUpdated;
			spacesManager.OnSpaceAppeared += SpacesManager_OnSpaceAppeared;
			spacesManager.OnSpaceDisappeared += SpacesManager_OnSpaceDisappeared;
		}

		private void SpacesManager_OnSpaceDisappeared(object sender, IServerSpace e)
		{
			var dashboard = GetDashboard();
			_notificationsService.RunAsAccountsDashboardChanged(dashboard);
		}

		private void SpacesManager_OnSpaceAppeared(object sender, IServerSpace e)
		{
			var dashboard = GetDashboard();
			_notificationsService.RunAsAccountsDashboardChanged(dashboard);
		}

		private void SpacesManager_OnSpaceUpdated(object sender, SpaceUpdatedEventArgs e)
		{
			var dashboard = GetDashboard();
			_notificationsService.RunAsAccountsDashboardChanged(dashboard);
		}

		private void _runAsAccountsManager_CollectionChanged(object sender, EventArgs e)
		{
			var dashboard = GetDashboard();
			_notificationsService.RunAsAccountsDashboardChanged(dashboard);
		}

		private void _agentsOrchestrator_MetricsUpdated(object sender, EventArgs e)
		{
			var dashboard = GetDashboard();
			_notificationsService.RunAsAccountsDashboardChanged(dashboard);
		}

		/// <summary>
		/// A job-count change sends only the agent carried in the event args and does not rebuild
		/// the dashboard.
		/// </summary>
		private void _agentsOrchestrator_JobsCountChanged(object sender, JobsCountChangedEventArgs e)
		{
			_notificationsService.ComputingAgentChanged(e.ComputingAgent);
		}

		private void _agentsOrchestrator_CollectionChanged(object sender, EventArgs e)
		{
			var dashboard = GetDashboard();
			_notificationsService.RunAsAccountsDashboardChanged(dashboard);
		}

		private void _agentsOrchestrator_AgentStatusChanged(object sender, IComputingAgent e)
		{
			_notificationsService.ComputingAgentChanged(e);
		}

		public RunAsAccountsDashboard GetDashboard()
		{
			// Groups every space by the run-as account in its security settings, so each account
			// below gets its spaces with one key lookup.
			var lookup = _spacesManager.Spaces.ToLookup(x => x.SpaceSecurity.RunAsAccount);

			var runAsAccounts = new List<RunAsAccountDashboardItem>();
			// Ids of agents matched to some account; the agents left over are treated as detached
			// later.
			var linkedAgents = new HashSet<Guid>();

			foreach (RunAsAccount runAsAccount in _runAsAccountsManager.GetAll())
			{
				// Picks the agent id that applies to the account's migration state; for
				// MigratingAgent, MigratingAgentInstanceId is used. Any other state throws, which
				// ends the whole build, even when the build runs inside one of the event handlers
				// above.
				Guid agentInstanceId = runAsAccount.MigrationState switch
				{
					RunAsAccountState.LinkedToAgent state => state.AgentInstanceId,
					RunAsAccountState.MigratingAgent state => state.MigratingAgentInstanceId,
					RunAsAccountState.PreparingToChangeAgent state => state.AgentInstanceId,
					_ => throw new NotSupportedException("RunAsAccountState has not supported state by dashboard")
				};

				// An account that no space references gets an empty list instead.
				var spaces = lookup.Contains(runAsAccount.RunAsAccountRef) ? lookup[runAsAccount.RunAsAccountRef].ToList() : new List<IServerSpace>();

				// An account whose agent id the orchestrator does not know still gets a row, with
				// no agent.
				if (_agentsOrchestrator.TryFindAgent(agentInstanceId, out IComputingAgent entity))
				{
					runAsAccounts.Add(new RunAsAccountDashboardItem(runAsAccount, OptionExt.SomeIfNotNull(entity), spaces));
					linkedAgents.Add(entity.AgentInstanceId);
				}
				else
				{
					runAsAccounts.Add(new RunAsAccountDashboardItem(runAsAccount, FSharpOption<IComputingAgent>.None, spaces));
				}
			}

			// Detached candidates are all of the orchestrator's agents minus the linked ones. For
			// example, with agents A, B and C and one account linked to A, the candidates are B
			// and C.
			var detachedAgents = new HashSet<Guid>(_agentsOrchestrator.GetAll().Select(x => x.AgentInstanceId));
			detachedAgents.ExceptWith(linkedAgents);

			var agents = new List<IComputingAgent>();
			foreach (Guid agentInstanceId in detachedAgents)
			{
				// Each candidate is looked up again and kept only if it is found and its status is
				// not NeverStarted. Continuing the example, if B never started, only C is listed.
				// The order follows the hash set and is not sorted.
				if (_agentsOrchestrator.TryFindAgent(agentInstanceId, out IComputingAgent entity) && entity.Status is not AgentStatus.NeverStarted)
				{
					agents.Add(entity);
				}
			}

			// Rows are sorted by visible name, ignoring case, so "alpha" comes before "Beta".
			return new RunAsAccountsDashboard
			{
				RunAsAccounts = runAsAccounts.OrderBy(x => x.RunAsAccount.VisibleName, StringComparer.OrdinalIgnoreCase).ToList(),
				DetachedAgents = agents
			};
		}
	}
}
