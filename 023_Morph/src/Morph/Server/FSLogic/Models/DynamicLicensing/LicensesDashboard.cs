using System;
using Microsoft.FSharp.Core;
using Morph.Engine.Licensing.Types;
using Morph.Server.FSLogic.Models.DynamicLicenses;

namespace Morph.Server.FSLogic.Models.DynamicLicensing
{
    /// <summary>
    /// The licences dashboard: the user licences, the installed licence file and the advanced
    /// space licences, as the dashboard service assembles them and the console shows them.
    /// Data only: no licence is checked here.
    /// </summary>
    public sealed class LicensesDashboard
    {
        public LicensesDashboard(DynamicUserLicensesPart dynamicUserLicenses, InstalledLicenseDetails licenseDetails, AdvancedSpacesPart advancedSpaces)
        {
            DynamicUserLicenses = dynamicUserLicenses;
            LicenseDetails = licenseDetails;
            AdvancedSpaces = advancedSpaces;
        }

        public DynamicUserLicensesPart DynamicUserLicenses { get; }

        public InstalledLicenseDetails LicenseDetails { get; }

        public AdvancedSpacesPart AdvancedSpaces { get; }
    }

    public sealed class DynamicUserLicensesPart
    {
        public DynamicUserLicensesPart(DynamicUserLicenseAssignment[] licenseAssignments, DynamicUserLicensePackItemMetrics[] licensePacks, LicensePackSummary[] licensePacksSummary, LicensePackError[] licensePackErrors)
        {
            LicenseAssignments = licenseAssignments;
            LicensePacks = licensePacks;
            LicensePacksSummary = licensePacksSummary;
            LicensePackErrors = licensePackErrors;
        }

        public DynamicUserLicenseAssignment[] LicenseAssignments { get; }

        public DynamicUserLicensePackItemMetrics[] LicensePacks { get; }

        public LicensePackSummary[] LicensePacksSummary { get; }

        public LicensePackError[] LicensePackErrors { get; }
    }

    public sealed class AdvancedSpacesPart
    {
        public AdvancedSpacesPart(ConsumerSpaceLicenseAssignment[] licenseAssignments, ConsumerSpacesLicensePackItemMetrics[] licensePacks, LicensePackError[] licensePackErrors)
        {
            LicenseAssignments = licenseAssignments;
            LicensePacks = licensePacks;
            LicensePackErrors = licensePackErrors;
        }

        public ConsumerSpaceLicenseAssignment[] LicenseAssignments { get; }

        public ConsumerSpacesLicensePackItemMetrics[] LicensePacks { get; }

        public LicensePackError[] LicensePackErrors { get; }
    }

    /// <summary>
    /// The installed licence file: its status text (Ok when the licence is valid, Error with the
    /// reason otherwise), its path when there is one, and whether it can be refreshed.
    /// </summary>
    public sealed class InstalledLicenseDetails
    {
        public InstalledLicenseDetails(FSharpOption<string> filePath, FSharpResult<string, string> statusText, bool canRefreshLicenseFile)
        {
            FilePath = filePath;
            StatusText = statusText;
            CanRefreshLicenseFile = canRefreshLicenseFile;
        }

        public FSharpOption<string> FilePath { get; }

        public FSharpResult<string, string> StatusText { get; }

        public bool CanRefreshLicenseFile { get; }
    }

    public sealed class LicensePackError
    {
        public LicensePackError(string packName, string message)
        {
            PackName = packName;
            Message = message;
        }

        public string PackName { get; }

        public string Message { get; }
    }

    public sealed class LicensePackSummary
    {
        public LicensePackSummary(DynamicLicenseType licenseType, LicensePackCounters counters)
        {
            LicenseType = licenseType;
            Counters = counters;
        }

        public DynamicLicenseType LicenseType { get; }

        public LicensePackCounters Counters { get; }
    }

    public sealed class DynamicUserLicensePackItemMetrics
    {
        public DynamicUserLicensePackItemMetrics(string packName, DynamicLicenseType licenseType, DateTime expirationDate, int totalCapacity, int assigned, int available, int oversubscribed)
        {
            PackName = packName;
            LicenseType = licenseType;
            ExpirationDate = expirationDate;
            TotalCapacity = totalCapacity;
            Assigned = assigned;
            Available = available;
            Oversubscribed = oversubscribed;
        }

        public string PackName { get; }

        public DynamicLicenseType LicenseType { get; }

        public DateTime ExpirationDate { get; }

        public int TotalCapacity { get; }

        public int Assigned { get; }

        public int Available { get; }

        public int Oversubscribed { get; }
    }

    public sealed class ConsumerSpacesLicensePackItem
    {
        public ConsumerSpacesLicensePackItem(string packName, DateTime expirationDate)
        {
            PackName = packName;
            ExpirationDate = expirationDate;
        }

        public string PackName { get; }

        public DateTime ExpirationDate { get; }
    }

    public sealed class ConsumerSpacesLicensePackItemMetrics
    {
        public ConsumerSpacesLicensePackItemMetrics(string packName, AdvancedSpacesServerType serverType, DateTime expirationDate, bool isUnlimited, int totalCapacity, int assigned, int available, int oversubscribed)
        {
            PackName = packName;
            ServerType = serverType;
            ExpirationDate = expirationDate;
            IsUnlimited = isUnlimited;
            TotalCapacity = totalCapacity;
            Assigned = assigned;
            Available = available;
            Oversubscribed = oversubscribed;
        }

        public string PackName { get; }

        public AdvancedSpacesServerType ServerType { get; }

        public DateTime ExpirationDate { get; }

        public bool IsUnlimited { get; }

        public int TotalCapacity { get; }

        public int Assigned { get; }

        public int Available { get; }

        public int Oversubscribed { get; }
    }

    /// <summary>
    /// The application a user licence is in use by: none, or a named application of a version.
    /// </summary>
    public abstract class UserApplicationType
    {
        public static UserApplicationType None { get; } = new NoneCase();

        public static UserApplicationType NewNamed(string name, Version version) => new Named(name, version);

        public bool IsNone => this is NoneCase;

        public bool IsNamed => this is Named;

        sealed class NoneCase : UserApplicationType
        {
            public override string ToString() => "None";
        }

        public sealed class Named : UserApplicationType
        {
            public Named(string name, Version version)
            {
                this.name = name;
                this.version = version;
            }

            public string name { get; }

            public Version version { get; }

            public override string ToString() => $"Named ({name}, {version})";
        }
    }

    /// <summary>
    /// The use a licence assignment is in: when, and by which application.
    /// </summary>
    public sealed class LicenseUsage
    {
        public LicenseUsage(DateTime lastActivity, UserApplicationType application)
        {
            this.lastActivity = lastActivity;
            this.application = application;
        }

        public DateTime lastActivity { get; }

        public UserApplicationType application { get; }
    }

    /// <summary>
    /// The state of a licence assignment: one case per state.
    /// </summary>
    public abstract class DynamicLicenseAssignmentStatus
    {
        public static DynamicLicenseAssignmentStatus Expired { get; } = new Simple("Expired");

        public static DynamicLicenseAssignmentStatus Oversubscribed { get; } = new Simple("Oversubscribed");

        public static DynamicLicenseAssignmentStatus AnMissingPack { get; } = new Simple("Missing pack");

        public static DynamicLicenseAssignmentStatus Unused { get; } = new Simple("Unused");

        public static DynamicLicenseAssignmentStatus NewInUse(LicenseUsage r) => new InUse(r);

        public static DynamicLicenseAssignmentStatus NewRemovedButQuarantined(DateTime till) => new RemovedButQuarantined(till);

        public bool IsExpired => ReferenceEquals(this, Expired);

        public bool IsOversubscribed => ReferenceEquals(this, Oversubscribed);

        public bool IsAnMissingPack => ReferenceEquals(this, AnMissingPack);

        public bool IsUnused => ReferenceEquals(this, Unused);

        public bool IsInUse => this is InUse;

        public bool IsRemovedButQuarantined => this is RemovedButQuarantined;

        sealed class Simple : DynamicLicenseAssignmentStatus
        {
            readonly string text;

            public Simple(string text) => this.text = text;

            public override string ToString() => text;
        }

        public sealed class InUse : DynamicLicenseAssignmentStatus
        {
            public InUse(LicenseUsage r) => this.r = r;

            public LicenseUsage r { get; }

            public override string ToString() => "In use";
        }

        public sealed class RemovedButQuarantined : DynamicLicenseAssignmentStatus
        {
            public RemovedButQuarantined(DateTime till) => this.till = till;

            public DateTime till { get; }

            public override string ToString() => $"Removed, quarantined till {till:u}";
        }
    }

    public sealed class DynamicUserLicenseAssignment
    {
        public DynamicUserLicenseAssignment(Guid id, string userName, string packName, string tags, DynamicLicenseAssignmentStatus status, FSharpOption<DateTime> lastUserActivity, Guid userFieldsRowVersion)
        {
            Id = id;
            UserName = userName;
            PackName = packName;
            Tags = tags;
            Status = status;
            LastUserActivity = lastUserActivity;
            UserFieldsRowVersion = userFieldsRowVersion;
        }

        public Guid Id { get; }

        public string UserName { get; }

        public string PackName { get; }

        public string Tags { get; }

        public DynamicLicenseAssignmentStatus Status { get; }

        public FSharpOption<DateTime> LastUserActivity { get; }

        public Guid UserFieldsRowVersion { get; }

        public string StatusAsReadableText() => Status.ToString();
    }

    public sealed class ConsumerSpaceLicenseAssignment
    {
        public ConsumerSpaceLicenseAssignment(Guid id, string spaceName, string packName, string tags, FSharpOption<ConsumerSpacesLicensePackItem> packItem, DynamicLicenseAssignmentStatus status, FSharpOption<DateTime> lastActivity, Guid userFieldsRowVersion)
        {
            Id = id;
            SpaceName = spaceName;
            PackName = packName;
            Tags = tags;
            PackItem = packItem;
            Status = status;
            LastActivity = lastActivity;
            UserFieldsRowVersion = userFieldsRowVersion;
        }

        public Guid Id { get; }

        public string SpaceName { get; }

        public string PackName { get; }

        public string Tags { get; }

        public FSharpOption<ConsumerSpacesLicensePackItem> PackItem { get; }

        public DynamicLicenseAssignmentStatus Status { get; }

        public FSharpOption<DateTime> LastActivity { get; }

        public Guid UserFieldsRowVersion { get; }

        public string StatusAsReadableText() => Status.ToString();

        /// <summary>
        /// The states the dashboard reports as assignment errors: a missing pack and an expired one.
        /// </summary>
        public bool IsStatusErroneous() => Status.IsAnMissingPack || Status.IsExpired;
    }

    public sealed class ChangeAssignmentResponse
    {
        public ChangeAssignmentResponse(DynamicUserLicenseAssignment[] changedRecords) => ChangedRecords = changedRecords;

        public DynamicUserLicenseAssignment[] ChangedRecords { get; }
    }

    public sealed class DeleteAssignmentResponse
    {
        public DeleteAssignmentResponse(DynamicUserLicenseAssignment[] notRemovedRecords) => NotRemovedRecords = notRemovedRecords;

        public DynamicUserLicenseAssignment[] NotRemovedRecords { get; }
    }

    public sealed class RevertQuarantineResponse
    {
        public RevertQuarantineResponse(DynamicUserLicenseAssignment value) => Value = value;

        public DynamicUserLicenseAssignment Value { get; }
    }

    public sealed class ChangeAdvancedSpaceAssignmentResponse
    {
        public ChangeAdvancedSpaceAssignmentResponse(ConsumerSpaceLicenseAssignment[] changedRecords) => ChangedRecords = changedRecords;

        public ConsumerSpaceLicenseAssignment[] ChangedRecords { get; }
    }

    public sealed class DeleteConsumerSpaceAssignmentResponse
    {
        public DeleteConsumerSpaceAssignmentResponse(ConsumerSpaceLicenseAssignment[] notRemovedRecords) => NotRemovedRecords = notRemovedRecords;

        public ConsumerSpaceLicenseAssignment[] NotRemovedRecords { get; }
    }
}
