/*
 * Data holders for a spaces dashboard: a list of items, each pairing a server space with an
 * optional run-as account and an optional computing agent.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
	public sealed class SpacesDashboard
	{
		public List<SpacesDashboardItem> Values
		{
			get;
			set;
		} = new List<SpacesDashboardItem>();
	}

	public sealed class SpacesDashboardItem
	{
		public IServerSpace ServerSpace
		{
			get;
		}

		public FSharpOption<RunAsAccount> RunAsAccount
		{
			get;
		}

		public FSharpOption<IComputingAgent> ComputingAgent
		{
			get;
		}

		public SpacesDashboardItem(IServerSpace serverSpace, FSharpOption<RunAsAccount> runAsAccount, FSharpOption<IComputingAgent> computingAgent)
		{
			// A null space throws, while the two options are stored as given with no checks.
			ServerSpace = serverSpace ?? throw new ArgumentNullException(nameof(serverSpace));
			RunAsAccount = runAsAccount;
			ComputingAgent = computingAgent;
		}
	}
}
