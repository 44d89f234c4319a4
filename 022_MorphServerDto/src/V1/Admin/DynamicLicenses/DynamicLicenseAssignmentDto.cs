#nullable enable
using System;

namespace Morph.Server.Dto.V1.Admin.DynamicLicenses;

/// <summary>
/// A user's assignment to a licence pack. UserFieldsRowVersion is sent back with a change, so a
/// change made meanwhile by someone else is detected.
/// </summary>
public sealed class DynamicLicenseAssignmentDto
{
    public Guid Id { get; set; }

    public DynamicLicenseAssignmentStatusDto Status { get; set; } = null!;

    public string Tags { get; set; } = null!;

    public string PackName { get; set; } = null!;

    public string UserName { get; set; } = null!;

    public DateTime? LastUserActivity { get; set; }

    public Guid UserFieldsRowVersion { get; set; }
}

/// <summary>
/// The state of an assignment, both as data and as readable text.
/// </summary>
public sealed class DynamicLicenseAssignmentStatusDto
{
    public DynamicLicenseAssignmentStatusDto(DynamicLicenseAssignmentStatusDataDto data, string text)
    {
        Data = data;
        Text = text;
    }

    public DynamicLicenseAssignmentStatusDataDto Data { get; }

    public string Text { get; }
}

/// <summary>
/// The state of an assignment: one case per state, with the data that state has.
/// </summary>
public abstract class DynamicLicenseAssignmentStatusDataDto
{
    public sealed class Expired : DynamicLicenseAssignmentStatusDataDto
    {
    }

    /// <summary>
    /// Removed, and kept until Till before the seat is free.
    /// </summary>
    public sealed class Quarantined : DynamicLicenseAssignmentStatusDataDto
    {
        public Quarantined(DateTime till)
        {
            Till = till;
        }

        public DateTime Till { get; }
    }

    public sealed class Oversubscribed : DynamicLicenseAssignmentStatusDataDto
    {
    }

    public sealed class MissingPack : DynamicLicenseAssignmentStatusDataDto
    {
    }

    public sealed class Unused : DynamicLicenseAssignmentStatusDataDto
    {
    }

    /// <summary>
    /// In use; Version is the version of the named application that uses it, or null.
    /// </summary>
    public sealed class InUse : DynamicLicenseAssignmentStatusDataDto
    {
        public InUse(string? version)
        {
            Version = version;
        }

        public string? Version { get; }
    }
}
