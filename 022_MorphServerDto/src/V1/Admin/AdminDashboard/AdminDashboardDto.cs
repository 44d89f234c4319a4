using Morph.Server.Dto.V1.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.Admin.AdminDashboard;

/// <summary>
/// The admin dashboard of the deployment: server version and licence, counts of spaces, users, groups and workers,
/// memory and the disks of the logs and system folders. The sections with counts always exist, so they can be
/// filled in place.
/// </summary>
public sealed class AdminDashboardDto
{
    [JsonProperty("server")]
    public AdminDashboardServerDto Server { get; set; } = new();

    [JsonProperty("spaces")]
    public AdminDashboardCounterDto Spaces { get; set; } = new();

    [JsonProperty("users")]
    public AdminDashboardCounterDto Users { get; set; } = new();

    [JsonProperty("groups")]
    public AdminDashboardCounterDto Groups { get; set; } = new();

    [JsonProperty("workers")]
    public AdminDashboardCounterDto Workers { get; set; } = new();

    [JsonProperty("ram")]
    public ComputerRamUsageDto Ram { get; set; }

    [JsonProperty("license")]
    public LicenseInfoDto License { get; set; }

    [JsonProperty("logsFolderDisk")]
    public DiskUsageInfoDto LogsFolderDisk { get; set; }

    [JsonProperty("systemFolderDisk")]
    public DiskUsageInfoDto SystemFolderDisk { get; set; }
}

public sealed class AdminDashboardServerDto
{
    [JsonProperty("version")]
    public string Version { get; set; }

    [JsonProperty("versionFull")]
    public string VersionFull { get; set; }
}

public sealed class AdminDashboardCounterDto
{
    [JsonProperty("totalCount")]
    public int TotalCount { get; set; }
}

/// <summary>
/// The server licence kind and its expiry date as yyyy-MM-dd; None (with an empty date) when there is no server licence.
/// </summary>
public sealed class LicenseInfoDto
{
    [JsonProperty("licenseType")]
    [JsonConverter(typeof(StringEnumConverter))]
    public LicenseTypeDto LicenseType { get; set; }

    [JsonProperty("expirationDate")]
    public string ExpirationDate { get; set; }
}

public enum LicenseTypeDto
{
    None,
    ServerStarter,
    ServerBasic,
    ServerForTeams,
    ServerEnterprise
}

/// <summary>
/// The disk a folder lies on: size and free space in bytes, and how much of it is used, in percent.
/// </summary>
public sealed class DiskUsageInfoDto
{
    [JsonProperty("path")]
    public string Path { get; set; }

    [JsonProperty("usedPercent")]
    public double UsedPercent { get; set; }

    [JsonProperty("totalFreeSpace")]
    public long TotalFreeSpace { get; set; }

    [JsonProperty("totalSize")]
    public long TotalSize { get; set; }
}
