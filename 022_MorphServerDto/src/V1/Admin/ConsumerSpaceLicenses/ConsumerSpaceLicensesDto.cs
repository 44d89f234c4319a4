#nullable enable
using System;
using Morph.Server.Dto.V1.Admin.DynamicLicenses;

namespace Morph.Server.Dto.V1.Admin.ConsumerSpaceLicenses;

/// <summary>
/// The consumer-space part of the licences dashboard: the packs, the spaces assigned to them and
/// the pack errors.
/// </summary>
public sealed class ConsumerSpaceLicensesDto
{
    public DynamicConsumerSpaceLicenseAssignmentDto[] AssignedLicenses { get; set; } = null!;

    public LicensePackErrorDto[] LicensePackErrors { get; set; } = null!;

    public ConsumerSpacePackItemDto[] LicensePacks { get; set; } = null!;
}

/// <summary>
/// A space's assignment to a consumer-space licence pack; PackExpiration is null when the pack is
/// not found.
/// </summary>
public sealed class DynamicConsumerSpaceLicenseAssignmentDto
{
    public Guid Id { get; set; }

    public string Tags { get; set; } = null!;

    public string PackName { get; set; } = null!;

    public string SpaceName { get; set; } = null!;

    public DateTime? LastActivity { get; set; }

    public Guid UserFieldsRowVersion { get; set; }

    public DateTime? PackExpiration { get; set; }

    public string StatusText { get; set; } = null!;

    public bool StatusIsErroneous { get; set; }
}

/// <summary>
/// The server edition a consumer-space pack is for.
/// </summary>
public enum ConsumerSpaceEditionTypeDto
{
    Professional,
    Essential,
    Enterprise,
}

/// <summary>
/// One consumer-space licence pack with its counters.
/// </summary>
public sealed class ConsumerSpacePackItemDto
{
    public string PackName { get; set; } = null!;

    public ConsumerSpaceEditionTypeDto Edition { get; set; }

    public DateTime ExpirationDate { get; set; }

    public bool IsUnlimited { get; set; }

    public LicensePackCountersDto Counters { get; set; } = new LicensePackCountersDto();
}
