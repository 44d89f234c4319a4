/*
 * One history entry: an action name, a UTC timestamp and an execution state.
 */
using System;

namespace Morph.WebHook.ApiModels.WebTask
{
	public class WebTaskExecutionHistory
	{
		public string Action { get; set; }
		public DateTime TimeStampUtc { get; set; }
		public ExecutionState State { get; set; }
	}
}
