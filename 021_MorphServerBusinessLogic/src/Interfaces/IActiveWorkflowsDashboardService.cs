/*
 * Builds the active workflows dashboard, taking an optional filter as an F# option.
 */
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Model.Journal;

namespace Morph.Server.BusinessLogic.Interfaces
{
	public interface IActiveWorkflowsDashboardService
	{
		ActiveWorkflowsDashboard GetDashboard(FSharpOption<ActiveWorkflowsFilter> filter);
	}
}
