using System;
using Morph.Engine.Licensing.Types;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.AdminDashboard
{
    /// <summary>
    /// The deployment overview the admin dashboard shows: server version and licence, the counts of
    /// spaces, users, groups and workers, the memory in use and the disks of the logs and system
    /// folders.
    /// </summary>
    public sealed class AdminDashboard
    {
        public AdminDashboard(ServerInfo server, SpacesInfo spaces, UsersInfo users, GroupsInfo groups, WorkersInfo workers, SystemInfo system)
        {
            Server = server ?? throw new ArgumentNullException(nameof(server));
            Spaces = spaces ?? throw new ArgumentNullException(nameof(spaces));
            Users = users ?? throw new ArgumentNullException(nameof(users));
            Groups = groups ?? throw new ArgumentNullException(nameof(groups));
            Workers = workers ?? throw new ArgumentNullException(nameof(workers));
            System = system ?? throw new ArgumentNullException(nameof(system));
        }

        public ServerInfo Server { get; }

        public SpacesInfo Spaces { get; }

        public UsersInfo Users { get; }

        public GroupsInfo Groups { get; }

        public WorkersInfo Workers { get; }

        public SystemInfo System { get; }

        public sealed class ServerInfo(string serverVersion, string serverVersionFull, LicenseResultForServer licenseResult)
        {
            public string ServerVersion { get; } = serverVersion;

            public string ServerVersionFull { get; } = serverVersionFull;

            public LicenseResultForServer LicenseResult { get; } = licenseResult;
        }

        public sealed class SpacesInfo(int totalSpaces)
        {
            public int TotalSpaces { get; } = totalSpaces;
        }

        public sealed class UsersInfo(int totalUsers)
        {
            public int TotalUsers { get; } = totalUsers;
        }

        public sealed class GroupsInfo(int totalGroups)
        {
            public int TotalGroups { get; } = totalGroups;
        }

        public sealed class WorkersInfo(int totalWorkers)
        {
            public int TotalWorkers { get; } = totalWorkers;
        }

        public sealed class SystemInfo(ComputerRAMUsage ram, DiskUsageInfo logsFolder, DiskUsageInfo systemFolder)
        {
            public ComputerRAMUsage Ram { get; } = ram;

            public DiskUsageInfo LogsFolder { get; } = logsFolder;

            public DiskUsageInfo SystemFolder { get; } = systemFolder;
        }

        public sealed class DiskUsageInfo(string path, double usedPercent, long totalFreeSpace, long totalSize)
        {
            public string Path { get; } = path;

            public double UsedPercent { get; } = usedPercent;

            public long TotalFreeSpace { get; } = totalFreeSpace;

            public long TotalSize { get; } = totalSize;
        }
    }
}
