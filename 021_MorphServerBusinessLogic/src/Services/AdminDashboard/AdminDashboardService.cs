using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;

namespace Morph.Server.BusinessLogic.Services.AdminDashboard
{
    /// <summary>
    /// The admin dashboard of the deployment, gathered at each call: the server's version and licence, how many spaces,
    /// users (the regular ones, not the service users), user groups and workers (run-as accounts) it has, the computer's
    /// memory and the disks of the logs and system folders.
    /// </summary>
    public class AdminDashboardService : IAdminDashboardService
    {
        private readonly ICachedLicenseManager _licenseManager;
        private readonly ISpacesService _spacesService;
        private readonly IUsersQueryService _usersQueryService;
        private readonly IUserGroupsQueryService _userGroupsQueryService;
        private readonly IRunAsAccountsManager _runAsAccountsManager;
        private readonly IAgentsMemoryUsageService _memoryUsageService;
        private readonly ISettingsManager _settingsManager;
        private readonly ISystemFolderProvider _systemFolderProvider;

        public AdminDashboardService(ICachedLicenseManager licenseManager, ISpacesService spacesService, IUsersQueryService usersQueryService,
            IUserGroupsQueryService userGroupsQueryService, IRunAsAccountsManager runAsAccountsManager, IAgentsMemoryUsageService memoryUsageService,
            ISettingsManager settingsManager, ISystemFolderProvider systemFolderProvider)
        {
            _licenseManager = licenseManager;
            _spacesService = spacesService;
            _usersQueryService = usersQueryService;
            _userGroupsQueryService = userGroupsQueryService;
            _runAsAccountsManager = runAsAccountsManager;
            _memoryUsageService = memoryUsageService;
            _settingsManager = settingsManager;
            _systemFolderProvider = systemFolderProvider;
        }

        public async Task<AdminDashboard> GetAdminDashboardAsync(InitiatorContext initiatorContext, CancellationToken cancellationToken)
        {
            var version = typeof(AdminDashboardService).Assembly.GetName().Version!;
            var users = await _usersQueryService.GetAllUsers().ConfigureAwait(false);
            var groups = await _userGroupsQueryService.QueryUsersGroupsAsync(Microsoft.FSharp.Core.FSharpOption<string>.None,
                new OrderedSkipTakePaging<UserGroupsDashboardOrderBy>(UserGroupsDashboardOrderBy.GroupName, SortOrder.Ascending, 0, int.MaxValue), cancellationToken).ConfigureAwait(false);
            var ram = _memoryUsageService.TryGetComputerRamUsage();
            return new AdminDashboard(
                new AdminDashboard.ServerInfo(version.ToString(3), version.ToString(), _licenseManager.GetEvaluatedServerLicense().LicenseResult),
                new AdminDashboard.SpacesInfo(_spacesService.Spaces.Count),
                new AdminDashboard.UsersInfo(users.Values.Count(x => x.UserKind.IsRegular)),
                new AdminDashboard.GroupsInfo(groups.items.Length),
                new AdminDashboard.WorkersInfo(_runAsAccountsManager.GetAll().Count),
                new AdminDashboard.SystemInfo(ram.IsSome() ? ram.Value : null, DiskUsage(_settingsManager.CurrentSettings.ServerLogsFolder), DiskUsage(_systemFolderProvider.Root)));
        }

        private static AdminDashboard.DiskUsageInfo DiskUsage(string path)
        {
            var drive = new DriveInfo(Path.GetFullPath(path));
            return new AdminDashboard.DiskUsageInfo(path, Math.Round(100d - (double)drive.TotalFreeSpace / drive.TotalSize * 100d, 2), drive.TotalFreeSpace, drive.TotalSize);
        }
    }
}
