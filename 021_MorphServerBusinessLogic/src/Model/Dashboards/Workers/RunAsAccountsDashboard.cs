namespace Morph.Server.BusinessLogic.Model.Dashboards.Workers
{
	using System.Collections.Generic;
	using Morph.Server.BusinessLogic.Services.ComputingAgents;

	/// <summary>
	/// Composite View Model aggregating RunAs accounts dashboard data (i.e. all configured RunAs accounts, their spaces and agents).
	/// </summary>
	public class RunAsAccountsDashboard
	{
		/// <summary>
		/// Both lists start empty, so a default dashboard never exposes null lists.
		/// </summary>
		public List<RunAsAccountDashboardItem> RunAsAccounts { get; set; } = new();
		/// <summary>
		/// Holds agents not attached to any listed RunAs account.
		/// </summary>
		public List<IComputingAgent> DetachedAgents { get; set; } = new();
	}
}
