/*
 * Event data that pairs a computing agent with its job count; both values are fixed at
 * construction.
 */
using System;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents
{
	public class JobsCountChangedEventArgs : EventArgs
	{
		public JobsCountChangedEventArgs(IComputingAgent computingAgent, int jobsCount)
		{
			ComputingAgent = computingAgent;
			JobsCount = jobsCount;
		}

		public IComputingAgent ComputingAgent
		{
			get;
		}

		public int JobsCount
		{
			get;
		}
	}
}
