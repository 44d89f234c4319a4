namespace Morph.Server.BusinessLogic.Model.Dashboards.Workers
{
	using System;
	using System.Collections.Generic;
	using Microsoft.FSharp.Core;
	using Morph.Server.BusinessLogic.Services.ComputingAgents;
	using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
	using Morph.Server.FSLogic.Models;

	/// <summary>
	/// View model wrapper over RunAsAccount item, containing elements that RunAsAccount is running over and an associated with RunAsAccount agent (if exist).
	/// </summary>
	public class RunAsAccountDashboardItem
	{
		/// <summary>
		/// RunAs account descriptor.
		/// </summary>
		public RunAsAccount RunAsAccount { get; }
		/// <summary>
		/// Computing agent associated with given RunAs Account. May not exist or is offline.
		/// </summary>
		public FSharpOption<IComputingAgent> ComputingAgent { get; }
		/// <summary>
		/// Non-empty list of spaces associated with given RunAs Account.
		/// </summary>
		public List<IServerSpace> Spaces { get; } = new();

		/// <summary>
		/// DI constructor.
		/// </summary>
		public RunAsAccountDashboardItem(
			RunAsAccount runAsAccount,
			FSharpOption<IComputingAgent> computingAgent,
			List<IServerSpace> spaces)
		{
			// Only null is rejected. An empty spaces list is accepted even though the property
			// documents it as non-empty.
			RunAsAccount = runAsAccount ?? throw new ArgumentNullException(nameof(runAsAccount));
			// None means no agent is associated or it is offline.
			ComputingAgent = computingAgent;
			Spaces = spaces ?? throw new ArgumentNullException(nameof(spaces));
		}
	}
}
