using Morph.Server.BusinessLogic.Model.Dashboards.Workers;

namespace Morph.Server.BusinessLogic.Services
{
    public interface IRunAsAccountsDashboardService
    {
        RunAsAccountsDashboard GetDashboard();
    }
}
