/*
 * Shows admins a diagnostics page that combines the licence manager's current debug info, the
 * stored debug info file content, and the thread pool's available worker and I/O completion thread
 * counts. Access requires the AdminAccess policy.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.ViewModels;

namespace Morph.Server.WebConsole.Controllers;

[AuthorizeAccessRoles(Policy = "AdminAccess")]
public class ServerController : WebController
{
    private readonly IServerDebugInfoService serverDebugInfoService;
    private readonly ICachedLicenseManager cachedLicenseManager;

    public ServerController(IServerDebugInfoService serverDebugInfoService, ICachedLicenseManager cachedLicenseManager)
    {
        this.serverDebugInfoService = serverDebugInfoService;
        this.cachedLicenseManager = cachedLicenseManager;
    }

    public IActionResult DebugInfo()
    {
        // GetAvailableThreads reports how many threads are free right now, not the pool's maximum,
        // so the numbers change with load.
        System.Threading.ThreadPool.GetAvailableThreads(out int calcThreads, out int ioThreads);

        var vm = new ServerDebugInfoViewModel()
        {
            CurrentDebugInfo = cachedLicenseManager.GetDebugInfo(),
            StoredDebugInfo = serverDebugInfoService.GetDebugInfoFileContent(),
            WorkerThreads = calcThreads,
            CompletionPortThreads = ioThreads
        };
        return View(vm);
    }

}
