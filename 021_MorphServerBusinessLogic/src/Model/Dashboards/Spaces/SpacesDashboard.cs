namespace Morph.Server.BusinessLogic.Model.Dashboards.Spaces
{
	using System;
	using System.Collections.Generic;
	using Microsoft.FSharp.Core;
	using Morph.Server.BusinessLogic.Services;
	using Morph.Server.BusinessLogic.Services.ComputingAgents;
	using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
	using Morph.Server.FSLogic.Models;

	/// <summary>
	/// Wrapper list for the spaces dashboard. It starts empty, not null.
	/// </summary>
	public sealed class SpacesDashboard
	{
		public List<SpacesDashboardItem> Values { get; set; } = new();
	}

	/// <summary>
	/// Immutable row for one space, combining its RunAs account, agent, feature state and pending
	/// task count.
	/// </summary>
	public sealed class SpacesDashboardItem
	{
		/// <summary>
		/// Space descriptor.
		/// </summary>
		public IServerSpace ServerSpace { get; }
		/// <summary>
		/// RunAs account descriptor. May not exist in case of RunAs account absence.
		/// </summary>
		public FSharpOption<RunAsAccount> RunAsAccount { get; }
		/// <summary>
		/// Computing agent associated with given RunAs Account. May not exist or is offline.
		/// </summary>
		public FSharpOption<IComputingAgent> ComputingAgent { get; }
		/// <summary>
		/// State of features enabled for a space.
		/// </summary>
		public AggregatedSpaceFeaturesState AggregatedSpaceFeaturesState { get; }
		/// <summary>
		/// A count of active pending tasks for a given space.
		/// </summary>
		public int TasksCount { get; }

		public SpacesDashboardItem(
			IServerSpace serverSpace,
			FSharpOption<RunAsAccount> runAsAccount,
			FSharpOption<IComputingAgent> computingAgent,
			AggregatedSpaceFeaturesState aggregatedSpaceFeaturesState,
			int tasksCount)
		{
			// Only the space is required. The account and the agent are options, and TasksCount is
			// not range-checked.
			ServerSpace = serverSpace ?? throw new ArgumentNullException(nameof(serverSpace));
			RunAsAccount = runAsAccount;
			ComputingAgent = computingAgent;
			AggregatedSpaceFeaturesState = aggregatedSpaceFeaturesState;
			TasksCount = tasksCount;
		}
	}
}
