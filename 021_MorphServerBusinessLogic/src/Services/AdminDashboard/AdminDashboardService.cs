using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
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
    /// Gathers the admin dashboard from the services that hold each figure: the server's version and the
    /// evaluated licence, the spaces, the user accounts and groups of the identity management, the workers
    /// (run-as accounts), the computer's memory and the disks of the logs and system folders.
    /// </summary>
    public sealed class AdminDashboardService : IAdminDashboardService
    {
        private const int GroupsPageSize = 1000;

        private readonly ICachedLicenseManager _cachedLicenseManager;
        private readonly ISpacesService _spacesService;
        private readonly IUsersQueryService _usersQueryService;
        private readonly IUserGroupsQueryService _userGroupsQueryService;
        private readonly IRunAsAccountsManager _runAsAccountsManager;
        private readonly IAgentsMemoryUsageService _agentsMemoryUsageService;
        private readonly ISettingsManager _settingsManager;
        private readonly ISystemFolderProvider _systemFolderProvider;

        public AdminDashboardService(ICachedLicenseManager cachedLicenseManager, ISpacesService spacesService,
            IUsersQueryService usersQueryService, IUserGroupsQueryService userGroupsQueryService,
            IRunAsAccountsManager runAsAccountsManager, IAgentsMemoryUsageService agentsMemoryUsageService,
            ISettingsManager settingsManager, ISystemFolderProvider systemFolderProvider)
        {
            _cachedLicenseManager = cachedLicenseManager ?? throw new ArgumentNullException(nameof(cachedLicenseManager));
            _spacesService = spacesService ?? throw new ArgumentNullException(nameof(spacesService));
            _usersQueryService = usersQueryService ?? throw new ArgumentNullException(nameof(usersQueryService));
            _userGroupsQueryService = userGroupsQueryService ?? throw new ArgumentNullException(nameof(userGroupsQueryService));
            _runAsAccountsManager = runAsAccountsManager ?? throw new ArgumentNullException(nameof(runAsAccountsManager));
            _agentsMemoryUsageService = agentsMemoryUsageService ?? throw new ArgumentNullException(nameof(agentsMemoryUsageService));
            _settingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager));
            _systemFolderProvider = systemFolderProvider ?? throw new ArgumentNullException(nameof(systemFolderProvider));
        }

        public async Task<AdminDashboard> GetAdminDashboardAsync(InitiatorContext initiatorContext, CancellationToken cancellationToken)
        {
            var assembly = typeof(AdminDashboardService).Assembly;
            var version = assembly.GetName().Version?.ToString() ?? string.Empty;
            var versionFull = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? version;
            var server = new AdminDashboard.ServerInfo(version, versionFull, _cachedLicenseManager.GetEvaluatedServerLicense().LicenseResult);

            var users = await _usersQueryService.GetAllUsers();

            // The groups query pages; the groups are counted page by page.
            var groupsCount = 0;
            for (var skip = 0; ; skip += GroupsPageSize)
            {
                var page = await _userGroupsQueryService.QueryUsersGroupsAsync(FSharpOption<string>.None,
                    new OrderedSkipTakePaging<UserGroupsDashboardOrderBy>(UserGroupsDashboardOrderBy.UserGroupId, SortOrder.Ascending, skip, GroupsPageSize),
                    cancellationToken);
                groupsCount += page.items.Length;
                if (!page.hasMore)
                {
                    break;
                }
            }

            var ram = _agentsMemoryUsageService.TryGetComputerRamUsage();
            var system = new AdminDashboard.SystemInfo(ram.IsSome() ? ram.Value : null,
                GetDiskUsage(_settingsManager.CurrentSettings.LogsFolder), GetDiskUsage(_systemFolderProvider.Root));

            return new AdminDashboard(server,
                new AdminDashboard.SpacesInfo(_spacesService.Spaces.Count),
                new AdminDashboard.UsersInfo(users.Count),
                new AdminDashboard.GroupsInfo(groupsCount),
                new AdminDashboard.WorkersInfo(_runAsAccountsManager.GetAll().Count),
                system);
        }

        /// <summary>
        /// The disk that holds the folder: its size, free space and the share in use.
        /// </summary>
        private static AdminDashboard.DiskUsageInfo GetDiskUsage(string path)
        {
            var drive = new DriveInfo(Path.GetFullPath(path));
            var usedPercent = drive.TotalSize == 0 ? 0d : Math.Round((drive.TotalSize - drive.TotalFreeSpace) * 100d / drive.TotalSize, 2);
            return new AdminDashboard.DiskUsageInfo(path, usedPercent, drive.TotalFreeSpace, drive.TotalSize);
        }
    }
}
