using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.AdminDashboard
{
    /// <summary>
    /// Gathers the admin dashboard of the deployment.
    /// </summary>
    public interface IAdminDashboardService
    {
        Task<AdminDashboard> GetAdminDashboardAsync(InitiatorContext initiatorContext, CancellationToken cancellationToken);
    }
}
