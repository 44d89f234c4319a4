using System;

namespace Morph.Server.Dto.V1.Admin.DynamicLicenses;

/// <summary>
/// The kind of seat a user licence pack gives.
/// </summary>
public enum UserLicenseTypeDto
{
    Writer,
    Reader,
}

/// <summary>
/// One user licence pack with its seat counters.
/// </summary>
public sealed class UserLicensePackItemDto
{
    public string PackName { get; set; }

    public UserLicenseTypeDto UserLicenseType { get; set; }

    public DateTime ExpirationDate { get; set; }

    public LicensePackCountersDto Counters { get; set; } = new LicensePackCountersDto();
}

/// <summary>
/// The seat counters of all packs of one licence type together.
/// </summary>
public sealed class LicensePackSummaryDto
{
    public UserLicenseTypeDto UserLicenseType { get; set; }

    public LicensePackCountersDto Counters { get; set; } = new LicensePackCountersDto();
}
