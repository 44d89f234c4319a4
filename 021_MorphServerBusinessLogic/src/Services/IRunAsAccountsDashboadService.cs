/*
 * Contract for building a snapshot of run-as accounts with their agents.
 */
namespace Morph.Server.BusinessLogic.Services
{
	public interface IRunAsAccountsDashboadService
	{
		RunAsAccountsDashboard GetDashboard();
	}
}
