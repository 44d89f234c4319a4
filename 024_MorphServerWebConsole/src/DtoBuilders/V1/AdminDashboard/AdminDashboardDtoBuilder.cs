/*
 * Converts the admin dashboard model into its response DTO. Server, space, user, group and worker
 * counts are copied directly. RAM, licence and the two folder-disk sections go through helper
 * builders. Any null section argument throws ArgumentNullException, which fails the whole
 * conversion.
 */
using System;
using System.Linq;
using Morph.Engine.Licensing;
using Morph.Engine.Licensing.Types;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.AdminDashboard;
using Morph.Server.Dto.V1.Admin.AdminDashboard;
using AdminDashboardModel = Morph.Server.BusinessLogic.Services.AdminDashboard.AdminDashboard;

namespace Morph.Server.WebConsole.DtoBuilders.V1.AdminDashboard;

/// <summary>
/// Builds <see cref="AdminDashboardDto"/> from <see cref="AdminDashboardModel"/>.
/// </summary>
public static class AdminDashboardDtoBuilder
{
    /// <summary>
    /// Converts admin dashboard to response format.
    /// </summary>
    public static AdminDashboardDto ToDto(AdminDashboardModel adminDashboard)
    {
        if (adminDashboard is null) {
            throw new ArgumentNullException(nameof(adminDashboard));
        }

        // Initializers such as Server = { ... } without new assign into objects the DTO already
        // holds. The DTO must therefore create Server, Spaces, Users, Groups and Workers itself,
        // or this throws NullReferenceException.
        var dto = new AdminDashboardDto
        {
            Server =
            {
                Version = adminDashboard.Server.ServerVersion,
                VersionFull = adminDashboard.Server.ServerVersionFull
            },
            Spaces =
            {
                TotalCount = adminDashboard.Spaces.TotalSpaces
            },
            Users =
            {
                TotalCount = adminDashboard.Users.TotalUsers
            },
            Groups =
            {
                TotalCount = adminDashboard.Groups.TotalGroups
            },
            Workers =
            {
                TotalCount = adminDashboard.Workers.TotalWorkers
            },
            Ram = ComputerRamUsageDtoBuilder.ToDto(adminDashboard.System.Ram),
            License = ToLicenseDto(adminDashboard.Server.LicenseResult),
            LogsFolderDisk = ToFolderDiskDto(adminDashboard.System.LogsFolder),
            SystemFolderDisk = ToFolderDiskDto(adminDashboard.System.SystemFolder)
        };

        return dto;
    }

    /// <summary>
    /// Copies path, used percent, free space and total size one to one; a null section throws, so a
    /// missing folder entry fails the whole dashboard.
    /// </summary>
    private static DiskUsageInfoDto ToFolderDiskDto(AdminDashboardModel.DiskUsageInfo diskUsageInfo)
    {
        if (diskUsageInfo is null) {
            throw new ArgumentNullException(nameof(diskUsageInfo));
        }

        var dto = new DiskUsageInfoDto
        {
            Path = diskUsageInfo.Path,
            UsedPercent = diskUsageInfo.UsedPercent,
            TotalFreeSpace = diskUsageInfo.TotalFreeSpace,
            TotalSize = diskUsageInfo.TotalSize
        };

        return dto;
    }

    private static LicenseInfoDto ToLicenseDto(LicenseResultForServer serverLicenseResult)
    {
        if (serverLicenseResult is null) {
            throw new ArgumentNullException(nameof(serverLicenseResult));
        }

        // Deconstructs the type and expiration pair from the licence mapping below.
        var (licenseType, expirationDate) = ToDto(serverLicenseResult);

        var dto = new LicenseInfoDto
        {
            ExpirationDate = expirationDate,
            LicenseType = licenseType
        };

        return dto;
    }

    private static (LicenseTypeDto LicenseType, string ExpirationDate) ToDto(LicenseResultForServer licenseResultForServer)
    {
        if (licenseResultForServer is null) {
            throw new ArgumentNullException(nameof(licenseResultForServer));
        }

        // Matches on the licence details held in Item1 and formats the expiry as year-month-day
        // with "yyyy-MM-dd".
        switch (licenseResultForServer) {
            case LicenseResultForServer.License { Item1: LicenseDetails.ServerBasic basic }:
                return (LicenseTypeDto.ServerBasic, basic.Item.ToString("yyyy-MM-dd"));
            case LicenseResultForServer.License { Item1: LicenseDetails.ServerEnterprise enterprise }:
                return (LicenseTypeDto.ServerEnterprise, enterprise.Item.ToString("yyyy-MM-dd"));
            case LicenseResultForServer.License { Item1: LicenseDetails.ServerForTeams teams }:
                return (LicenseTypeDto.ServerForTeams, teams.Item.ToString("yyyy-MM-dd"));
            case LicenseResultForServer.License { Item1: LicenseDetails.ServerStarter starter }:
                return (LicenseTypeDto.ServerStarter, starter.Item.ToString("yyyy-MM-dd"));
            // Covers any result that is not a License, and any details type not listed above,
            // giving None with an empty expiration string.
            default:
                return (LicenseTypeDto.None, string.Empty);
        }
    }
}
